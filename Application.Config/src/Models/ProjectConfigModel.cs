/*
 * Holds one project's configuration as bindable properties: identity, MES endpoints, a scanner,
 * angle/flip/rotate command codes, a flow-line device, up to two grading devices with their trays,
 * ingredient lists, mode flags and retry settings. Every setter follows one pattern. It compares
 * the incoming value with its backing field and returns early when they are equal; otherwise it
 * stores the value and passes a PropertyChangedEventArgs naming the property to the inherited
 * OnPropertyChanged, so listeners hear only real changes. No setter reads or adjusts another
 * property, so related settings can disagree. GetPassword is the only member with its own logic,
 * deriving a password from ExtraProperty on each call.
 */
using Application.Share.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Application.Config.Models
{
    /// <summary>
    /// There is no constructor, so every field starts at its initializer. String fields initialised
    /// with default! are null at runtime until assigned, despite their non-nullable type, and
    /// anything reading them on a fresh instance must be ready for null.
    /// </summary>
    public class ProjectConfigModel : BaseModel
    {
        /// <summary>
        /// Index starts at 0. Like every int property here, it is stored without a range check, so
        /// a negative value passes through unchanged.
        /// </summary>
        private int index = default;
        public int Index
        {
            get => index;
            set
            {
                if (index == value) return;
                index = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Index)));
            }
        }

        /// <summary>
        /// Command slots compare with the static object.Equals, which is reference equality for
        /// command types that don't override Equals. Assigning a second, separately built command
        /// with identical behaviour therefore still raises a change, while null to null returns
        /// early.
        /// </summary>
        private ICommand? isEnabledCommand = default;
        public ICommand? IsEnabledCommand
        {
            get => isEnabledCommand;
            set
            {
                if (Equals(isEnabledCommand, value)) return;
                isEnabledCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabledCommand)));
            }
        }

        private ICommand? editCommand = default;
        public ICommand? EditCommand
        {
            get => editCommand;
            set
            {
                if (Equals(editCommand, value)) return;
                editCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EditCommand)));
            }
        }

        /// <summary>
        /// The class only stores the three commands; nothing here invokes them or checks
        /// CanExecute. Replacing one with null is allowed by the nullable type and raises a change
        /// when a command was present.
        /// </summary>
        private ICommand? delCommand = default;
        public ICommand? DelCommand
        {
            get => delCommand;
            set
            {
                if (Equals(delCommand, value)) return;
                delCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DelCommand)));
            }
        }

        /// <summary>
        /// ProjectName compares with the string == operator, which is ordinal and case-sensitive,
        /// so "Line1" to "line1" counts as a change. Because the field begins as null, assigning
        /// null before any other value returns early and raises nothing.
        /// </summary>
        private string projectName = default!;
        public string ProjectName
        {
            get => projectName;
            set
            {
                if (projectName == value) return;
                projectName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProjectName)));
            }
        }

        /// <summary>
        /// IsEnabled reads false on a fresh instance, while most other enabled flags in this class
        /// start true.
        /// </summary>
        private bool isEnabled = default;
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        /// <summary>
        /// Line and Wks are free text with no trimming or validation, so a value differing only by
        /// surrounding whitespace counts as a change and is stored as given.
        /// </summary>
        private string line = default!;
        public string Line
        {
            get => line;
            set
            {
                if (line == value) return;
                line = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Line)));
            }
        }

        private string wks = default!;
        public string Wks
        {
            get => wks;
            set
            {
                if (wks == value) return;
                wks = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Wks)));
            }
        }

        /// <summary>
        /// The MES request and feedback flags both start true, so a new instance reports both as on
        /// while MesRequestUrl and MesFeedbackUrl are still null.
        /// </summary>
        private bool mesRequestEnabled = true;
        public bool MesRequestEnabled
        {
            get => mesRequestEnabled;
            set
            {
                if (mesRequestEnabled == value) return;
                mesRequestEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MesRequestEnabled)));
            }
        }

        private bool mesFeedbackEnabled = true;
        public bool MesFeedbackEnabled
        {
            get => mesFeedbackEnabled;
            set
            {
                if (mesFeedbackEnabled == value) return;
                mesFeedbackEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MesFeedbackEnabled)));
            }
        }

        /// <summary>
        /// MES URLs are plain strings with no parsing or format check; any text, including a
        /// malformed address, is stored as given.
        /// </summary>
        private string mesRequestUrl = default!;
        public string MesRequestUrl
        {
            get => mesRequestUrl;
            set
            {
                if (mesRequestUrl == value) return;
                mesRequestUrl = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MesRequestUrl)));
            }
        }

        private string mesFeedbackUrl = default!;
        public string MesFeedbackUrl
        {
            get => mesFeedbackUrl;
            set
            {
                if (mesFeedbackUrl == value) return;
                mesFeedbackUrl = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MesFeedbackUrl)));
            }
        }

        /// <summary>
        /// ScannerEnabled defaults to true while ScannerIp stays null until assigned, so a fresh
        /// instance shows an enabled scanner with no address.
        /// </summary>
        private bool scannerEnabled = true;
        public bool ScannerEnabled
        {
            get => scannerEnabled;
            set
            {
                if (scannerEnabled == value) return;
                scannerEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScannerEnabled)));
            }
        }

        private string scannerIp = default!;
        public string ScannerIp
        {
            get => scannerIp;
            set
            {
                if (scannerIp == value) return;
                scannerIp = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScannerIp)));
            }
        }

        /// <summary>
        /// ScannerPort starts at 30003 and accepts any int; values outside 0–65535 are not rejected
        /// here.
        /// </summary>
        private int scannerPort = 30003;
        public int ScannerPort
        {
            get => scannerPort;
            set
            {
                if (scannerPort == value) return;
                scannerPort = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScannerPort)));
            }
        }

        /// <summary>
        /// ScannerCmd is a string, not a number, so "1" and "01" are different values and switching
        /// between them raises a change.
        /// </summary>
        private string scannerCmd = "1";
        public string ScannerCmd
        {
            get => scannerCmd;
            set
            {
                if (scannerCmd == value) return;
                scannerCmd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScannerCmd)));
            }
        }

        /// <summary>
        /// ScannerTimeout defaults to 2100 and, being a plain int, keeps zero or negative values as
        /// set.
        /// </summary>
        private int scannerTimeout = 2100;
        public int ScannerTimeout
        {
            get => scannerTimeout;
            set
            {
                if (scannerTimeout == value) return;
                scannerTimeout = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScannerTimeout)));
            }
        }

        /// <summary>
        /// ScannerTrialCount starts at 3 and has no lower bound here; 0 or -1 is stored unchanged.
        /// </summary>
        private int scannerTrialCount = 3;
        public int ScannerTrialCount
        {
            get => scannerTrialCount;
            set
            {
                if (scannerTrialCount == value) return;
                scannerTrialCount = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScannerTrialCount)));
            }
        }

        /// <summary>
        /// BarcodeAddress starts null like the other address strings, and its format is not
        /// checked.
        /// </summary>
        private string barcodeAddress = default!;
        public string BarcodeAddress
        {
            get => barcodeAddress;
            set
            {
                if (barcodeAddress == value) return;
                barcodeAddress = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BarcodeAddress)));
            }
        }

        /// <summary>
        /// BarcodeLength is a nullable ushort, so "not set" (null) is distinct from 0 and real
        /// lengths run only from 0 to 65535. The lifted == treats null == null as equal, so
        /// re-assigning null returns early, while going from null to 0 raises a change.
        /// </summary>
        private ushort? barcodeLength = default;
        public ushort? BarcodeLength
        {
            get => barcodeLength;
            set
            {
                if (barcodeLength == value) return;
                barcodeLength = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BarcodeLength)));
            }
        }

        /// <summary>
        /// Angle, flip and rotate each pair an enabled flag, true by default, with string command
        /// codes. The codes are stored as given, and nothing here stops two of them from holding
        /// the same text.
        /// </summary>
        private bool angleEnabled = true;
        public bool AngleEnabled
        {
            get => angleEnabled;
            set
            {
                if (angleEnabled == value) return;
                angleEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AngleEnabled)));
            }
        }

        private string angleOkCmd = "1";
        public string AngleOkCmd
        {
            get => angleOkCmd;
            set
            {
                if (angleOkCmd == value) return;
                angleOkCmd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AngleOkCmd)));
            }
        }

        /// <summary>
        /// AngleNgCmd defaults to "2", differing from AngleOkCmd's "1"; setting both to the same
        /// string is accepted without complaint.
        /// </summary>
        private string angleNgCmd = "2";
        public string AngleNgCmd
        {
            get => angleNgCmd;
            set
            {
                if (angleNgCmd == value) return;
                angleNgCmd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AngleNgCmd)));
            }
        }

        private bool flipEnabled = true;
        public bool FlipEnabled
        {
            get => flipEnabled;
            set
            {
                if (flipEnabled == value) return;
                flipEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlipEnabled)));
            }
        }

        /// <summary>
        /// FlipOkCmd and FlipNgCmd use the same "1" and "2" defaults as the angle pair, but the two
        /// pairs are separate fields and change independently.
        /// </summary>
        private string flipOkCmd = "1";
        public string FlipOkCmd
        {
            get => flipOkCmd;
            set
            {
                if (flipOkCmd == value) return;
                flipOkCmd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlipOkCmd)));
            }
        }

        private string flipNgCmd = "2";
        public string FlipNgCmd
        {
            get => flipNgCmd;
            set
            {
                if (flipNgCmd == value) return;
                flipNgCmd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlipNgCmd)));
            }
        }

        private bool rotateEnabled = true;
        public bool RotateEnabled
        {
            get => rotateEnabled;
            set
            {
                if (rotateEnabled == value) return;
                rotateEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RotateEnabled)));
            }
        }

        /// <summary>
        /// Rotation carries three codes rather than two: left "1", right "2" and an NG code "0",
        /// all independent strings.
        /// </summary>
        private string rotateLeftCmd = "1";
        public string RotateLeftCmd
        {
            get => rotateLeftCmd;
            set
            {
                if (rotateLeftCmd == value) return;
                rotateLeftCmd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RotateLeftCmd)));
            }
        }

        private string rotateRightCmd = "2";
        public string RotateRightCmd
        {
            get => rotateRightCmd;
            set
            {
                if (rotateRightCmd == value) return;
                rotateRightCmd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RotateRightCmd)));
            }
        }

        private string rotateNgCmd = "0";
        public string RotateNgCmd
        {
            get => rotateNgCmd;
            set
            {
                if (rotateNgCmd == value) return;
                rotateNgCmd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RotateNgCmd)));
            }
        }

        /// <summary>
        /// FlowLineDeviceEnabled defaults to true while FlowLineDeviceIp is null and
        /// FlowLineDevicePort is 0, so a fresh instance has the device enabled with no endpoint.
        /// </summary>
        private bool flowLineDeviceEnabled = true;
        public bool FlowLineDeviceEnabled
        {
            get => flowLineDeviceEnabled;
            set
            {
                if (flowLineDeviceEnabled == value) return;
                flowLineDeviceEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLineDeviceEnabled)));
            }
        }

        private string flowLineDeviceIp = default!;
        public string FlowLineDeviceIp
        {
            get => flowLineDeviceIp;
            set
            {
                if (flowLineDeviceIp == value) return;
                flowLineDeviceIp = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLineDeviceIp)));
            }
        }

        /// <summary>
        /// FLVirIdAddr and the other FL*Addr strings hold device addresses as opaque text; this
        /// class neither parses them nor applies FlowLineAddrOffset to them.
        /// </summary>
        private string flVirIdAddr = default!;
        public string FLVirIdAddr
        {
            get => flVirIdAddr;
            set
            {
                if (flVirIdAddr == value) return;
                flVirIdAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLVirIdAddr)));
            }
        }

        /// <summary>
        /// FlowLineDevicePort starts at 0 and, like ScannerPort, accepts any int without a range
        /// check.
        /// </summary>
        private int flowLineDevicePort = default;
        public int FlowLineDevicePort
        {
            get => flowLineDevicePort;
            set
            {
                if (flowLineDevicePort == value) return;
                flowLineDevicePort = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLineDevicePort)));
            }
        }

        private string flInpositionAddr = default!;
        public string FLInpositionAddr
        {
            get => flInpositionAddr;
            set
            {
                if (flInpositionAddr == value) return;
                flInpositionAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLInpositionAddr)));
            }
        }

        private string flHbAddr = default!;
        public string FLHbAddr
        {
            get => flHbAddr;
            set
            {
                if (flHbAddr == value) return;
                flHbAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLHbAddr)));
            }
        }

        /// <summary>
        /// FLHbInterval starts at 2000, the same default as GradingHbInterval. The two are separate
        /// fields, and both accept any int, including zero or negative values.
        /// </summary>
        private int flHbInterval = 2000;
        public int FLHbInterval
        {
            get => flHbInterval;
            set
            {
                if (flHbInterval == value) return;
                flHbInterval = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLHbInterval)));
            }
        }

        /// <summary>
        /// The tray number, layer, angle, flip, rotate and feedback addresses below follow the same
        /// rule as FLInpositionAddr: null until assigned, compared ordinally, stored without
        /// validation.
        /// </summary>
        private string flTrayNoAddr = default!;
        public string FLTrayNoAddr
        {
            get => flTrayNoAddr;
            set
            {
                if (flTrayNoAddr == value) return;
                flTrayNoAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLTrayNoAddr)));
            }
        }

        private string flLayerAddr = default!;
        public string FLLayerAddr
        {
            get => flLayerAddr;
            set
            {
                if (flLayerAddr == value) return;
                flLayerAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLLayerAddr)));
            }
        }

        private string flAngleAddr = default!;
        public string FLAngleAddr
        {
            get => flAngleAddr;
            set
            {
                if (flAngleAddr == value) return;
                flAngleAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLAngleAddr)));
            }
        }

        private string flFlipAddr = default!;
        public string FLFlipAddr
        {
            get => flFlipAddr;
            set
            {
                if (flFlipAddr == value) return;
                flFlipAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLFlipAddr)));
            }
        }

        private string flRotateAddr = default!;
        public string FLRotateAddr
        {
            get => flRotateAddr;
            set
            {
                if (flRotateAddr == value) return;
                flRotateAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLRotateAddr)));
            }
        }

        private string flFeedbackAddr = default!;
        public string FLFeedbackAddr
        {
            get => flFeedbackAddr;
            set
            {
                if (flFeedbackAddr == value) return;
                flFeedbackAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLFeedbackAddr)));
            }
        }

        /// <summary>
        /// FLFeedbackEnabled starts false, unlike most enabled flags here, and is not linked to
        /// FLFeedbackAddr; either can be set without the other.
        /// </summary>
        private bool flFeedbackEnabled = default;
        public bool FLFeedbackEnabled
        {
            get => flFeedbackEnabled;
            set
            {
                if (flFeedbackEnabled == value) return;
                flFeedbackEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FLFeedbackEnabled)));
            }
        }

        /// <summary>
        /// FlowLinePositionsCount is a separate int. Changing it neither adds nor removes items in
        /// FlowLinePositions, so the two can disagree, for example a count of 4 with an empty
        /// collection.
        /// </summary>
        private int flowLinePositionsCount = default;
        public int FlowLinePositionsCount
        {
            get => flowLinePositionsCount;
            set
            {
                if (flowLinePositionsCount == value) return;
                flowLinePositionsCount = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLinePositionsCount)));
            }
        }

        /// <summary>
        /// The collection is created empty with the instance, so it is non-null unless null is
        /// assigned. Its setter fires only when a different instance is assigned, because
        /// ObservableCollection does not override Equals. Adding or removing items raises the
        /// collection's own CollectionChanged but no change for this property.
        /// </summary>
        private ObservableCollection<FlowLinePositionModel> flowLinePositions = new ObservableCollection<FlowLinePositionModel>();
        public ObservableCollection<FlowLinePositionModel> FlowLinePositions
        {
            get => flowLinePositions;
            set
            {
                if (Equals(flowLinePositions, value)) return;
                flowLinePositions = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLinePositions)));
            }
        }

        /// <summary>
        /// GradingDeviceEnabled starts true, while the second grading device's flag starts false.
        /// </summary>
        private bool gradingDeviceEnabled = true;
        public bool GradingDeviceEnabled
        {
            get => gradingDeviceEnabled;
            set
            {
                if (gradingDeviceEnabled == value) return;
                gradingDeviceEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDeviceEnabled)));
            }
        }

        private string gradingDeviceIp = default!;
        public string GradingDeviceIp
        {
            get => gradingDeviceIp;
            set
            {
                if (gradingDeviceIp == value) return;
                gradingDeviceIp = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDeviceIp)));
            }
        }

        /// <summary>
        /// GradingDevicePort starts at 0 and has no range check, the same as the other port
        /// properties.
        /// </summary>
        private int gradingDevicePort = default;
        public int GradingDevicePort
        {
            get => gradingDevicePort;
            set
            {
                if (gradingDevicePort == value) return;
                gradingDevicePort = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDevicePort)));
            }
        }

        private string gradingHbAddr = default!;
        public string GradingHbAddr
        {
            get => gradingHbAddr;
            set
            {
                if (gradingHbAddr == value) return;
                gradingHbAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingHbAddr)));
            }
        }

        private int gradingHbInterval = 2000;
        public int GradingHbInterval
        {
            get => gradingHbInterval;
            set
            {
                if (gradingHbInterval == value) return;
                gradingHbInterval = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingHbInterval)));
            }
        }

        /// <summary>
        /// MaxTrays is not tied to GradingTrays; setting MaxTrays to 3 leaves a five-item
        /// GradingTrays untouched.
        /// </summary>
        private int maxTrays = default;
        public int MaxTrays
        {
            get => maxTrays;
            set
            {
                if (maxTrays == value) return;
                maxTrays = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxTrays)));
            }
        }

        /// <summary>
        /// GradingTrays and Grading2Trays are separate instances created with the object, so
        /// editing one never affects the other unless the same instance is assigned to both.
        /// </summary>
        private ObservableCollection<GradingTrayModel> gradingTrays = new ObservableCollection<GradingTrayModel>();
        public ObservableCollection<GradingTrayModel> GradingTrays
        {
            get => gradingTrays;
            set
            {
                if (Equals(gradingTrays, value)) return;
                gradingTrays = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingTrays)));
            }
        }

        /// <summary>
        /// MaxLayers starts at 0 and is a plain count with no check against any collection.
        /// </summary>
        private int maxLayers = default;
        public int MaxLayers
        {
            get => maxLayers;
            set
            {
                if (maxLayers == value) return;
                maxLayers = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxLayers)));
            }
        }

        /// <summary>
        /// Ingredients and Ignores are independent collections of different item types. The class
        /// never compares them, so keeping them consistent is left to the code that fills them.
        /// </summary>
        private ObservableCollection<IngredientModel> ingredients = new ObservableCollection<IngredientModel>();
        public ObservableCollection<IngredientModel> Ingredients
        {
            get => ingredients;
            set
            {
                if (Equals(ingredients, value)) return;
                ingredients = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Ingredients)));
            }
        }

        private ObservableCollection<IngredientIgnoreModel> ignores = new ObservableCollection<IngredientIgnoreModel>();
        public ObservableCollection<IngredientIgnoreModel> Ignores
        {
            get => ignores;
            set
            {
                if (Equals(ignores, value)) return;
                ignores = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Ignores)));
            }
        }

        /// <summary>
        /// Device type, name and endian-type properties are free strings. No fixed set of allowed
        /// values is enforced here, and all of them start null.
        /// </summary>
        private string flowLineDeviceType = default!;
        public string FlowLineDeviceType
        {
            get => flowLineDeviceType;
            set
            {
                if (flowLineDeviceType == value) return;
                flowLineDeviceType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLineDeviceType)));
            }
        }

        private string gradingDeviceType = default!;
        public string GradingDeviceType
        {
            get => gradingDeviceType;
            set
            {
                if (gradingDeviceType == value) return;
                gradingDeviceType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDeviceType)));
            }
        }

        private string flowLineDeviceName = default!;
        public string FlowLineDeviceName
        {
            get => flowLineDeviceName;
            set
            {
                if (flowLineDeviceName == value) return;
                flowLineDeviceName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLineDeviceName)));
            }
        }

        private string gradingDeviceName = default!;
        public string GradingDeviceName
        {
            get => gradingDeviceName;
            set
            {
                if (gradingDeviceName == value) return;
                gradingDeviceName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDeviceName)));
            }
        }

        /// <summary>
        /// LayerFailedCount defaults to 10 and LayerFailedDelayMs to 1000. Both are signed ints, so
        /// negative values can be stored, unlike the uint DataWriteFailed pair further down.
        /// </summary>
        private int layerFailedCount = 10;
        public int LayerFailedCount
        {
            get => layerFailedCount;
            set
            {
                if (layerFailedCount == value) return;
                layerFailedCount = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LayerFailedCount)));
            }
        }

        private int layerFailedDelayMs = 1000;
        public int LayerFailedDelayMs
        {
            get => layerFailedDelayMs;
            set
            {
                if (layerFailedDelayMs == value) return;
                layerFailedDelayMs = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LayerFailedDelayMs)));
            }
        }

        /// <summary>
        /// GradingCount defaults to 10, while Grading2Count for the second device defaults to 5.
        /// </summary>
        private int gradingCount = 10;
        public int GradingCount
        {
            get => gradingCount;
            set
            {
                if (gradingCount == value) return;
                gradingCount = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingCount)));
            }
        }

        /// <summary>
        /// GradingDevice2Enabled starts false, so a fresh instance has the second device off, with
        /// null address strings and port 0.
        /// </summary>
        private bool gradingDevice2Enabled = default;
        public bool GradingDevice2Enabled
        {
            get => gradingDevice2Enabled;
            set
            {
                if (gradingDevice2Enabled == value) return;
                gradingDevice2Enabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDevice2Enabled)));
            }
        }

        private string gradingDevice2Ip = default!;
        public string GradingDevice2Ip
        {
            get => gradingDevice2Ip;
            set
            {
                if (gradingDevice2Ip == value) return;
                gradingDevice2Ip = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDevice2Ip)));
            }
        }

        private int gradingDevice2Port = default;
        public int GradingDevice2Port
        {
            get => gradingDevice2Port;
            set
            {
                if (gradingDevice2Port == value) return;
                gradingDevice2Port = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDevice2Port)));
            }
        }

        private string grading2HbAddr = default!;
        public string Grading2HbAddr
        {
            get => grading2HbAddr;
            set
            {
                if (grading2HbAddr == value) return;
                grading2HbAddr = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Grading2HbAddr)));
            }
        }

        /// <summary>
        /// MaxTrays2, like MaxTrays, is a plain count with no link to its tray collection
        /// Grading2Trays.
        /// </summary>
        private int maxTrays2 = default;
        public int MaxTrays2
        {
            get => maxTrays2;
            set
            {
                if (maxTrays2 == value) return;
                maxTrays2 = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxTrays2)));
            }
        }

        private ObservableCollection<GradingTrayModel> grading2Trays = new ObservableCollection<GradingTrayModel>();
        public ObservableCollection<GradingTrayModel> Grading2Trays
        {
            get => grading2Trays;
            set
            {
                if (Equals(grading2Trays, value)) return;
                grading2Trays = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Grading2Trays)));
            }
        }

        private string gradingDevice2Name = default!;
        public string GradingDevice2Name
        {
            get => gradingDevice2Name;
            set
            {
                if (gradingDevice2Name == value) return;
                gradingDevice2Name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDevice2Name)));
            }
        }

        private string gradingDevice2Type = default!;
        public string GradingDevice2Type
        {
            get => gradingDevice2Type;
            set
            {
                if (gradingDevice2Type == value) return;
                gradingDevice2Type = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingDevice2Type)));
            }
        }

        private int grading2Count = 5;
        public int Grading2Count
        {
            get => grading2Count;
            set
            {
                if (grading2Count == value) return;
                grading2Count = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Grading2Count)));
            }
        }

        /// <summary>
        /// The three address offsets are shorts, so they range from -32768 to 32767 and start at 0.
        /// They are stored here and applied nowhere in this class.
        /// </summary>
        private short flowLineAddrOffset = default;
        public short FlowLineAddrOffset
        {
            get => flowLineAddrOffset;
            set
            {
                if (flowLineAddrOffset == value) return;
                flowLineAddrOffset = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLineAddrOffset)));
            }
        }

        private short gradingAddrOffset = default;
        public short GradingAddrOffset
        {
            get => gradingAddrOffset;
            set
            {
                if (gradingAddrOffset == value) return;
                gradingAddrOffset = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingAddrOffset)));
            }
        }

        private short grading2AddrOffset = default;
        public short Grading2AddrOffset
        {
            get => grading2AddrOffset;
            set
            {
                if (grading2AddrOffset == value) return;
                grading2AddrOffset = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Grading2AddrOffset)));
            }
        }

        private string flowLineEndianType = default!;
        public string FlowLineEndianType
        {
            get => flowLineEndianType;
            set
            {
                if (flowLineEndianType == value) return;
                flowLineEndianType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlowLineEndianType)));
            }
        }

        private string gradingEndianType = default!;
        public string GradingEndianType
        {
            get => gradingEndianType;
            set
            {
                if (gradingEndianType == value) return;
                gradingEndianType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GradingEndianType)));
            }
        }

        private string grading2EndianType = default!;
        public string Grading2EndianType
        {
            get => grading2EndianType;
            set
            {
                if (grading2EndianType == value) return;
                grading2EndianType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Grading2EndianType)));
            }
        }

        /// <summary>
        /// NormalMode starts true and MulSideMode false, and likewise MainASide starts true and
        /// MainBSide false. Each setter changes only its own field, so nothing here keeps either
        /// pair mutually exclusive; both flags of a pair can end up true together.
        /// </summary>
        private bool normalMode = true;
        public bool NormalMode
        {
            get => normalMode;
            set
            {
                if (normalMode == value) return;
                normalMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NormalMode)));
            }
        }

        private bool mulSideMode = default;
        public bool MulSideMode
        {
            get => mulSideMode;
            set
            {
                if (mulSideMode == value) return;
                mulSideMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MulSideMode)));
            }
        }

        private bool mainASide = true;
        public bool MainASide
        {
            get => mainASide;
            set
            {
                if (mainASide == value) return;
                mainASide = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainASide)));
            }
        }

        private bool mainBSide = default;
        public bool MainBSide
        {
            get => mainBSide;
            set
            {
                if (mainBSide == value) return;
                mainBSide = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainBSide)));
            }
        }

        /// <summary>
        /// ASideQty and BSideQty are uint, so negative quantities cannot be stored. Values run from
        /// 0 to 4,294,967,295 and start at 0.
        /// </summary>
        private uint aSideQty = default;
        public uint ASideQty
        {
            get => aSideQty;
            set
            {
                if (aSideQty == value) return;
                aSideQty = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ASideQty)));
            }
        }

        private uint bSideQty = default;
        public uint BSideQty
        {
            get => bSideQty;
            set
            {
                if (bSideQty == value) return;
                bSideQty = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BSideQty)));
            }
        }

        /// <summary>
        /// DataWriteFailedCount uses uint, unlike the int LayerFailedCount, so it defaults to 10
        /// and can never be negative.
        /// </summary>
        private uint dataWriteFailedCount = 10;
        public uint DataWriteFailedCount
        {
            get => dataWriteFailedCount;
            set
            {
                if (dataWriteFailedCount == value) return;
                dataWriteFailedCount = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataWriteFailedCount)));
            }
        }

        /// <summary>
        /// Delay in milliseconds per the name. It is not validated beyond being unsigned, as the
        /// entity stores it.
        /// </summary>
        private uint dataWriteFailedDelayMs = 1000;
        public uint DataWriteFailedDelayMs
        {
            get => dataWriteFailedDelayMs;
            set
            {
                if (dataWriteFailedDelayMs == value) return;
                dataWriteFailedDelayMs = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataWriteFailedDelayMs)));
            }
        }

        /// <summary>
        /// VirIdEnabled starts true, while QueueGradingEnabled, BarcodeCheckFlag,
        /// FullTrayRequestFlag and ReverseString all start false.
        /// </summary>
        private bool virIdEnabled = true;
        public bool VirIdEnabled
        {
            get => virIdEnabled;
            set
            {
                if (virIdEnabled == value) return;
                virIdEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VirIdEnabled)));
            }
        }

        private bool queueGradingEnabled = default;
        public bool QueueGradingEnabled
        {
            get => queueGradingEnabled;
            set
            {
                if (queueGradingEnabled == value) return;
                queueGradingEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(QueueGradingEnabled)));
            }
        }

        private bool barcodeCheckFlag = default;
        public bool BarcodeCheckFlag
        {
            get => barcodeCheckFlag;
            set
            {
                if (barcodeCheckFlag == value) return;
                barcodeCheckFlag = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BarcodeCheckFlag)));
            }
        }

        /// <summary>
        /// ExtraProperty is the raw text GetPassword reads. It starts null, so a fresh instance
        /// yields the default password. GetPassword recomputes from the current value on every call
        /// and caches nothing, so a change here shows on the next call.
        /// </summary>
        private string extraProperty = default!;
        public string ExtraProperty
        {
            get => extraProperty;
            set
            {
                if (extraProperty == value) return;
                extraProperty = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExtraProperty)));
            }
        }

        /// <summary>
        /// Returns the admin password. A blank, empty or null ExtraProperty falls back to the
        /// built-in default. Otherwise the text after the first colon is returned, as the editor
        /// saves it ("p:" + password). For example, "pwd:abc" gives "abc", "a:b:c" gives "b:c",
        /// and a value without any colon is the password itself.
        /// </summary>
        public string GetPassword()
        {
            // IsNullOrWhiteSpace covers null, "" and text such as "   ". Otherwise IndexOf(':')
            // finds the first colon. With no colon it returns -1, the range starts at 0, and the
            // whole string comes back. For " :x", which is not whitespace-only, the colon is at 1
            // and the result is "x".
            if (string.IsNullOrWhiteSpace(ExtraProperty))
            {
                return "123456";
            }
            else
            {
                // "pwd:" returns an empty string rather than falling back to the default.
                return ExtraProperty[(ExtraProperty.IndexOf(':') + 1)..];
            }
        }

        /// <summary>
        /// 工位Id
        /// </summary>
        private string wksId = default!;
        /// <summary>
        /// WksId is separate from Wks; assigning one never updates the other, and both compare
        /// ordinally.
        /// </summary>
        public string WksId
        {
            get => wksId;
            set
            {
                if (wksId == value) return;
                wksId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(WksId)));
            }
        }

        /// <summary>
        /// FullTrayRequestUrl is the only URL property with a non-null default, so it reads a
        /// string even on a fresh instance, while the MES URL fields read null until set.
        /// </summary>
        private string fullTrayRequestUrl = "http://192.168.2.253:53291/api/pack/doGradingPack";
        public string FullTrayRequestUrl
        {
            get => fullTrayRequestUrl;
            set
            {
                if (fullTrayRequestUrl == value) return;
                fullTrayRequestUrl = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FullTrayRequestUrl)));
            }
        }

        /// <summary>
        /// FullTrayRequestFlag starts false. FullTrayRequestUrl keeps its value whichever way the
        /// flag is set, since neither setter touches the other.
        /// </summary>
        private bool fullTrayRequestFlag = default;
        public bool FullTrayRequestFlag
        {
            get => fullTrayRequestFlag;
            set
            {
                if (fullTrayRequestFlag == value) return;
                fullTrayRequestFlag = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FullTrayRequestFlag)));
            }
        }

        /// <summary>
        /// ReverseString starts false and is only stored here; no string in this class is reversed
        /// by it.
        /// </summary>
        private bool reverseString = default;
        public bool ReverseString
        {
            get => reverseString;
            set
            {
                if (reverseString == value) return;
                reverseString = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReverseString)));
            }
        }
    }
}
