/*
 * Holds one station's settings for data binding, and builds the single controller connection that
 * those settings describe. Every property setter compares the new value with the stored field and
 * returns early when they are equal. It stores the value and raises PropertyChanged only on a real
 * change, so a binding that writes back the same value causes no event. ConnectPlc reads PlcIp,
 * PlcPort, InpositionAddress and ReleaseAddress. It keeps the resulting connection in _plc, so
 * every call after the first shares that one object. The connection is rebuilt only when it
 * reports disconnected, not when a setting changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using S7.Net;
using System;
using System.Threading.Tasks;

namespace Prirelin.Wpf.Barcodes.Models
{
    /// <summary>
    /// Station settings plus the one S7 controller connection built from them; the connection lives
    /// in _plc and is reused across calls.
    /// </summary>
    public class ProjectConfigModel : ObservableObject
    {
        /// <summary>
        /// Cached connection, created lazily by ConnectPlc and replaced when it reports
        /// disconnected.
        /// </summary>
        Plc? _plc;
        /// <summary>
        /// OnPropertyChanged is called with no argument in every setter. The toolkit fills in the
        /// calling property's name, so the event names the property being set, here Id.
        /// </summary>
        public long Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                // The event fires after the field is stored, so a handler that reads Id back sees
                // the new value.
                OnPropertyChanged();
            }
        }
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                // The ordinal comparison is case-sensitive and exact. Changing "abc" to "ABC"
                // raises the event, and so does changing null to "" because the two are not equal.
                // Null to null counts as equal and raises nothing.
                if (String.Equals(_projectName, value, StringComparison.Ordinal))
                    return;
                _projectName = value;
                OnPropertyChanged();
            }
        }
        public string Wks
        {
            get { return _Wks; }
            set
            {
                if (String.Equals(_Wks, value, StringComparison.Ordinal))
                    return;
                _Wks = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Setting this does not touch _plc. The new address is used only when ConnectPlc builds a
        /// new connection: on the first call, or after the cached one is found disconnected.
        /// </summary>
        public string PlcIp
        {
            get { return _plcIp; }
            set
            {
                if (String.Equals(_plcIp, value, StringComparison.Ordinal))
                    return;
                _plcIp = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// This value is passed straight to the Plc constructor as the TCP port, and no range check
        /// is made here.
        /// </summary>
        public int PlcPort
        {
            get { return _plcPort; }
            set
            {
                if (_plcPort == value)
                    return;
                _plcPort = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// ConnectPlc returns null while this is null or empty. This class stores the text without
        /// parsing it.
        /// </summary>
        public string InpositionAddress
        {
            get { return _inpositionAddress; }
            set
            {
                if (String.Equals(_inpositionAddress, value, StringComparison.Ordinal))
                    return;
                _inpositionAddress = value;
                OnPropertyChanged();
            }
        }

        public string ReleaseAddress
        {
            get { return _releaseAddress; }
            set
            {
                // ReleaseAddress has the same rule as InpositionAddress: it must be non-empty for
                // ConnectPlc to return a connection.
                if (String.Equals(_releaseAddress, value, StringComparison.Ordinal))
                    return;
                _releaseAddress = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Null means the signal type is not chosen; Nullable.Equals treats two nulls as equal so
        /// no change event fires.
        /// </summary>
        public bool? InpositionAddressIsBool
        {
            get { return _inpositionAddressIsBool; }
            set
            {
                if (Nullable.Equals(_inpositionAddressIsBool, value))
                    return;
                _inpositionAddressIsBool = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Kept as text so one field can hold a bit or a numeric value, depending on
        /// InpositionAddressIsBool.
        /// </summary>
        public string InpositionVal
        {
            get { return _inpositionVal; }
            set
            {
                if (String.Equals(_inpositionVal, value, StringComparison.Ordinal))
                    return;
                _inpositionVal = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// This pairs with ReleaseVal in the same way InpositionAddressIsBool pairs with
        /// InpositionVal. Null also means no type has been chosen.
        /// </summary>
        public bool? ReleaseAddressIsBool
        {
            get { return _releaseAddressIsBool; }
            set
            {
                if (Nullable.Equals(_releaseAddressIsBool, value))
                    return;
                _releaseAddressIsBool = value;
                OnPropertyChanged();
            }
        }
        public string ReleaseVal
        {
            get { return _releaseVal; }
            set
            {
                // ReleaseVal starts as "1", so a new object already has a release value before
                // anything is bound to it.
                if (String.Equals(_releaseVal, value, StringComparison.Ordinal))
                    return;
                _releaseVal = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ScannerTrial and ScannerTimeout default to 0; their use and units are decided by
        /// callers.
        /// </summary>
        public int ScannerTrial
        {
            get { return _scannerTrial; }
            set
            {
                // Integer settings such as this compare by value. Writing the same number twice
                // raises only one change event.
                if (_scannerTrial == value)
                    return;
                _scannerTrial = value;
                OnPropertyChanged();
            }
        }
        public int ScannerTimeout
        {
            get { return _scannerTimeout; }
            set
            {
                if (_scannerTimeout == value)
                    return;
                _scannerTimeout = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Scanner string fields have no initializer, so they start as null. A binding that writes
        /// "" into an untouched field counts as a change.
        /// </summary>
        public string Scanner1Ip
        {
            get { return _scanner1Ip; }
            set
            {
                if (String.Equals(_scanner1Ip, value, StringComparison.Ordinal))
                    return;
                _scanner1Ip = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Scanner port fields default to 0 and are not range-checked here.
        /// </summary>
        public int Scanner1Port
        {
            get { return _scanner1Port; }
            set
            {
                if (_scanner1Port == value)
                    return;
                _scanner1Port = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The trigger command is stored as plain text, exactly as it was set.
        /// </summary>
        public string Scanner1TriggerCommand
        {
            get { return _scanner1TriggerCommand; }
            set
            {
                if (String.Equals(_scanner1TriggerCommand, value, StringComparison.Ordinal))
                    return;
                _scanner1TriggerCommand = value;
                OnPropertyChanged();
            }
        }
        public string Scanner1Address
        {
            get { return _scanner1Address; }
            set
            {
                if (String.Equals(_scanner1Address, value, StringComparison.Ordinal))
                    return;
                _scanner1Address = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Zero is the default, so a length check reading this must decide what 0 means.
        /// </summary>
        public int Barcode1Length
        {
            get { return _barcode1Length; }
            set
            {
                if (_barcode1Length == value)
                    return;
                _barcode1Length = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Scanner 1 has no enabled flag, so it is always configured; scanners 2 to 4 can be
        /// switched off.
        /// </summary>
        public bool Scanner2Enabled
        {
            // Enabled flags start false, so a new object has scanners 2 to 4 switched off.
            get { return _scanner2Enabled; }
            set
            {
                if (_scanner2Enabled == value)
                    return;
                _scanner2Enabled = value;
                OnPropertyChanged();
            }
        }
        public string Scanner2Ip
        {
            get { return _scanner2Ip; }
            set
            {
                // The setters for scanner 2's fields do not look at Scanner2Enabled. Its address,
                // port and command are kept and editable while the scanner is disabled.
                if (String.Equals(_scanner2Ip, value, StringComparison.Ordinal))
                    return;
                _scanner2Ip = value;
                OnPropertyChanged();
            }
        }
        public int Scanner2Port
        {
            get { return _scanner2Port; }
            set
            {
                if (_scanner2Port == value)
                    return;
                _scanner2Port = value;
                OnPropertyChanged();
            }
        }
        public string Scanner2TriggerCommand
        {
            get { return _scanner2TriggerCommand; }
            set
            {
                if (String.Equals(_scanner2TriggerCommand, value, StringComparison.Ordinal))
                    return;
                _scanner2TriggerCommand = value;
                OnPropertyChanged();
            }
        }
        public string Scanner2Address
        {
            get { return _scanner2Address; }
            set
            {
                if (String.Equals(_scanner2Address, value, StringComparison.Ordinal))
                    return;
                _scanner2Address = value;
                OnPropertyChanged();
            }
        }
        public int Barcode2Length
        {
            get { return _barcode2Length; }
            set
            {
                if (_barcode2Length == value)
                    return;
                _barcode2Length = value;
                OnPropertyChanged();
            }
        }

        public bool Scanner3Enabled
        {
            get { return _scanner3Enabled; }
            set
            {
                // Scanner 3's flag works like Scanner2Enabled: only a change between true and
                // false raises the event.
                if (_scanner3Enabled == value)
                    return;
                _scanner3Enabled = value;
                OnPropertyChanged();
            }
        }
        public string Scanner3Ip
        {
            get { return _scanner3Ip; }
            set
            {
                if (String.Equals(_scanner3Ip, value, StringComparison.Ordinal))
                    return;
                _scanner3Ip = value;
                OnPropertyChanged();
            }
        }
        public int Scanner3Port
        {
            get { return _scanner3Port; }
            set
            {
                if (_scanner3Port == value)
                    return;
                _scanner3Port = value;
                OnPropertyChanged();
            }
        }
        public string Scanner3TriggerCommand
        {
            get { return _scanner3TriggerCommand; }
            set
            {
                if (String.Equals(_scanner3TriggerCommand, value, StringComparison.Ordinal))
                    return;
                _scanner3TriggerCommand = value;
                OnPropertyChanged();
            }
        }
        public string Scanner3Address
        {
            get { return _scanner3Address; }
            set
            {
                if (String.Equals(_scanner3Address, value, StringComparison.Ordinal))
                    return;
                _scanner3Address = value;
                OnPropertyChanged();
            }
        }
        public int Barcode3Length
        {
            get { return _barcode3Length; }
            set
            {
                if (_barcode3Length == value)
                    return;
                _barcode3Length = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Placed between scanner 3 and 4 settings but applies to the whole station.
        /// </summary>
        public string MesUrl
        {
            get { return _mesUrl; }
            set
            {
                if (String.Equals(_mesUrl, value, StringComparison.Ordinal))
                    return;
                _mesUrl = value;
                OnPropertyChanged();
            }
        }
        public bool Scanner4Enabled
        {
            get { return _scanner4Enabled; }
            set
            {
                // Scanner4Enabled governs the settings stored under the SecurityScanner names
                // below.
                if (_scanner4Enabled == value)
                    return;
                _scanner4Enabled = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The fourth scanner uses the Security prefix while its enable and length fields use 4.
        /// </summary>
        public string SecurityScannerIp
        {
            get { return _securityScannerIp; }
            set
            {
                // This is compared ordinally like the other scanner IPs and starts as null.
                if (String.Equals(_securityScannerIp, value, StringComparison.Ordinal))
                    return;
                _securityScannerIp = value;
                OnPropertyChanged();
            }
        }
        public int SecurityScannerPort
        {
            get { return _securityScannerPort; }
            set
            {
                if (_securityScannerPort == value)
                    return;
                _securityScannerPort = value;
                OnPropertyChanged();
            }
        }
        public string SecurityScannerTriggerCommand
        {
            get { return _securityScannerTriggerCommand; }
            set
            {
                if (String.Equals(_securityScannerTriggerCommand, value, StringComparison.Ordinal))
                    return;
                _securityScannerTriggerCommand = value;
                OnPropertyChanged();
            }
        }
        public string SecurityScannerAddress
        {
            get { return _securityScannerAddress; }
            set
            {
                if (String.Equals(_securityScannerAddress, value, StringComparison.Ordinal))
                    return;
                _securityScannerAddress = value;
                OnPropertyChanged();
            }
        }
        public int Barcode4Length
        {
            get { return _barcode4Length; }
            set
            {
                // Barcode4Length belongs to the same scanner as the SecurityScanner fields, even
                // though the names differ.
                if (_barcode4Length == value)
                    return;
                _barcode4Length = value;
                OnPropertyChanged();
            }
        }
        public bool InpositionReset
        {
            get { return _inpositionReset; }
            set
            {
                // This is a stored flag with the same change check; nothing in this class reads
                // it.
                if (_inpositionReset == value)
                    return;
                _inpositionReset = value;
                OnPropertyChanged();
            }
        }
        public bool IsBarcodeInPlc
        {
            get { return _isBarcodeInPlc; }
            set
            {
                // IsBarcodeInPlc is stored here only; ConnectPlc does not consult it.
                if (_isBarcodeInPlc == value)
                    return;
                _isBarcodeInPlc = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Returns a connected controller, or null when any of PlcIp, InpositionAddress or
        /// ReleaseAddress is empty or the connection is down. Blocks the calling thread for up to
        /// 100 ms plus the connect time.
        /// </summary>
        public Plc? ConnectPlc()
        {
            // isConnect holds the result of the most recent IsConnected read and decides whether
            // _plc is returned.
            bool isConnect = false;
            // The null test is repeated by IsNullOrEmpty; both address checks are needed because
            // the returned controller is useless without the two signal points.
            if (PlcIp == null || string.IsNullOrEmpty(PlcIp))
            {
                // The early returns leave _plc untouched. An existing connection stays open even
                // when a required setting is cleared, but it is not handed out.
                return null;
            }
            if (InpositionAddress == null || string.IsNullOrEmpty(InpositionAddress))
            {
                return null;
            }
            if (ReleaseAddress == null || string.IsNullOrEmpty(ReleaseAddress))
            {
                return null;
            }
            // The first call builds the object and opens it; a later call that finds it
            // disconnected opens a fresh one.
            if (_plc == null)
            {
                // Rack 0 and slot 0 are passed as fixed values; PlcPort defaults to 102.
                _plc = new Plc(CpuType.S71500, PlcIp, PlcPort, 0, 0);
                // If Open throws, the exception reaches the caller and _plc keeps the unopened
                // object. The next call then takes the else branch, sees IsConnected false, and
                // closes and rebuilds it.
                _plc.Open();
                // When the connection is healthy, this read is the only check made on the first
                // call.
                isConnect = _plc.IsConnected;

            }
            else
            {
                // When this reads true, the cached instance is returned as it is, even if PlcIp or
                // PlcPort changed since it was built. A changed address takes effect only after a
                // disconnect.
                isConnect = _plc.IsConnected;
                if (!isConnect)
                {
                    // The old instance is closed before being dropped so its socket is released
                    // before reconnecting.
                    _plc?.Close();
                    // _plc is cleared before the delay, so nothing can reach the closed instance
                    // during the pause.
                    _plc = null;
                    // Short pause between close and reopen so the controller sees the old session
                    // end; Wait blocks the caller.
                    Task.Delay(100).Wait();
                    // The rebuilt connection uses the current PlcIp and PlcPort, so edited
                    // settings are applied at this point.
                    _plc = new Plc(CpuType.S71500, PlcIp, PlcPort, 0, 0);
                    // If Open throws, _plc already holds the new unopened instance, so the next
                    // call tries again.
                    _plc.Open();
                }
                // Read again after reopening; a failed reconnect still gives null below.
                isConnect = _plc.IsConnected;
            }
            // Worked trace: on the first call with all three settings filled and an unreachable
            // controller, Open either throws or leaves IsConnected false. In the second case this
            // returns null and _plc still holds the instance, which the next call recreates.
            if (!isConnect)
            {
                return null;
            }
            // The same object stored in _plc goes to every caller. A caller that closes it makes
            // the next ConnectPlc see it disconnected and rebuild it.
            return _plc;
        }
        /// <summary>
        /// Byte order, offset, reversal, slave address and protocol are stored here only;
        /// ConnectPlc ignores them and always uses S7-1500.
        /// </summary>
        public string EndienType
        {
            get { return _EndienType; }
            set
            {
                if (String.Equals(_EndienType, value, StringComparison.Ordinal))
                    return;
                _EndienType = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// OffsetAddress defaults to 0, which is indistinguishable from an offset that was
        /// deliberately set to zero.
        /// </summary>
        public int OffsetAddress
        {
            get { return _OffsetAddress; }
            set
            {
                if (_OffsetAddress == value)
                    return;
                _OffsetAddress = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// IsReverseString defaults to false; it is only stored and bound here.
        /// </summary>
        public bool IsReverseString
        {
            get { return _IsReverseString; }
            set
            {
                if (_IsReverseString == value)
                    return;
                _IsReverseString = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// SlaveAddress defaults to 0, with no range check.
        /// </summary>
        public int SlaveAddress
        {
            get { return _SlaveAddress; }
            set
            {
                if (_SlaveAddress == value)
                    return;
                _SlaveAddress = value;
                OnPropertyChanged();
            }
        }
        public string PlcProtoType
        {
            get { return _PlcProtoType; }
            set
            {
                // The protocol text starts as null and compares ordinally, so "s7" and "S7" count
                // as different values.
                if (String.Equals(_PlcProtoType, value, StringComparison.Ordinal))
                    return;
                _PlcProtoType = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Separate from Barcode1Length to Barcode4Length; nothing here keeps the two sets
        /// consistent.
        /// </summary>
        public int BarcodeString1Length
        {
            get { return _BarcodeString1Length; }
            set
            {
                if (_BarcodeString1Length == value)
                    return;
                _BarcodeString1Length = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// All four string-length fields default to 0, in the same way as Barcode1Length to
        /// Barcode4Length.
        /// </summary>
        public int BarcodeString2Length
        {
            get { return _BarcodeString2Length; }
            set
            {
                if (_BarcodeString2Length == value)
                    return;
                _BarcodeString2Length = value;
                OnPropertyChanged();
            }
        }
        public int BarcodeString3Length
        {
            get { return _BarcodeString3Length; }
            set
            {
                if (_BarcodeString3Length == value)
                    return;
                _BarcodeString3Length = value;
                OnPropertyChanged();
            }
        }
        public int BarcodeString4Length
        {
            get { return _BarcodeString4Length; }
            set
            {
                if (_BarcodeString4Length == value)
                    return;
                _BarcodeString4Length = value;
                OnPropertyChanged();
            }
        }
        public bool IsReleaseByGrading
        {
            get { return _IsReleaseByGrading; }
            set
            {
                // IsReleaseByGrading starts false on a new object.
                if (_IsReleaseByGrading == value)
                    return;
                _IsReleaseByGrading = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A new object has Id 0 until a value is assigned or loaded.
        /// </summary>
        private long _id;
        /// <summary>
        /// Defaults apply only to new objects; values loaded from storage replace them.
        /// </summary>
        private string _projectName = "防伪码校验";
        /// <summary>
        /// Station name and project name both have non-null defaults, so their bindings show text
        /// on a new object.
        /// </summary>
        private string _Wks = "SMYZ001";
        private string _plcIp = "10.35.81.14";
        /// <summary>
        /// 102 is the standard ISO-on-TCP port used by S7 controllers.
        /// </summary>
        private int _plcPort = 102;
        /// <summary>
        /// Both signal addresses start as null, so ConnectPlc on a new object returns null until
        /// both are set.
        /// </summary>
        private string _inpositionAddress;
        private string _releaseAddress;
        /// <summary>
        /// Both IsBool fields start as null, meaning no signal type has been chosen yet.
        /// </summary>
        private bool? _inpositionAddressIsBool;
        /// <summary>
        /// Default trigger and release value is "1", matching a set bit or numeric 1.
        /// </summary>
        private string _inpositionVal = "1";
        private bool? _releaseAddressIsBool;
        private string _releaseVal = "1";
        /// <summary>
        /// Trial count and timeout both start at 0 on a new object.
        /// </summary>
        private int _scannerTrial;
        private int _scannerTimeout;
        private string _scanner1Ip;
        private int _scanner1Port;
        private string _scanner1TriggerCommand;
        private string _scanner1Address;
        private int _barcode1Length;
        /// <summary>
        /// Enabled flags for scanners 2 to 4 all start false.
        /// </summary>
        private bool _scanner2Enabled;
        private string _scanner2Ip;
        private int _scanner2Port;
        private string _scanner2TriggerCommand;
        private string _scanner2Address;
        private int _barcode2Length;
        private bool _scanner3Enabled;
        private string _scanner3Ip;
        private int _scanner3Port;
        private string _scanner3TriggerCommand;
        private string _scanner3Address;
        private int _barcode3Length;
        private string _mesUrl = "http://10.35.80.15:53291/api/mes/serialCodeCheck";
        private bool _scanner4Enabled;
        private string _securityScannerIp;
        private int _securityScannerPort;
        private string _securityScannerTriggerCommand;
        private string _securityScannerAddress;
        /// <summary>
        /// The fourth length field also starts at 0, like the other three.
        /// </summary>
        private int _barcode4Length;
        private bool _inpositionReset;
        private bool _isBarcodeInPlc;
        /// <summary>
        /// The byte-order, protocol and other extra controller fields start as null or zero, and
        /// ConnectPlc does not read them.
        /// </summary>
        private string _EndienType;
        private int _OffsetAddress;
        private bool _IsReverseString;
        private int _SlaveAddress;
        private string _PlcProtoType;
        /// <summary>
        /// The BarcodeString lengths are independent fields with their own 0 defaults.
        /// </summary>
        private int _BarcodeString1Length;
        private int _BarcodeString2Length;
        private int _BarcodeString3Length;
        private int _BarcodeString4Length;
        /// <summary>
        /// IsReleaseByGrading starts false, the default value for a bool field.
        /// </summary>
        private bool _IsReleaseByGrading;
    }
}
