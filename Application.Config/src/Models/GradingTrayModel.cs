/*
 * Holds one grading tray's configuration as bindable state: identifiers, a display name, two count
 * address strings, five boolean options and three command slots. Every property follows the same
 * pattern: the setter compares the new value with the backing field and returns early when they
 * match. Otherwise it stores the value and calls OnPropertyChanged with the property's own name
 * through nameof, so a rename keeps the notified name in step. No setter validates, clamps or
 * updates another property, so any consistency between fields must come from whoever sets them.
 */
using Application.Share.Models;
using System.Windows.Input;

namespace Application.Config.Models
{
    public class GradingTrayModel : BaseModel
    {
         private long _projectConfigId;
        public long ProjectConfigId
        {
            get => _projectConfigId;
            set
            {
                // Equal values return early, so assigning the same ProjectConfigId again raises no
                // change notification; on a fresh instance the field is 0, so setting 0 notifies
                // nothing.
                if(_projectConfigId == value) return;
                _projectConfigId = value;
                OnPropertyChanged(nameof(ProjectConfigId));
            }
        }

        private int _deviceIndex;
        public int DeviceIndex
        {
            get => _deviceIndex;
            set
            {
                if(_deviceIndex == value) return;
                _deviceIndex = value;
                OnPropertyChanged(nameof(DeviceIndex));
            }
        }

        /// <summary>
        /// Index and DeviceIndex accept any integer, including negatives, with no range check
        /// against a device or tray count.
        /// </summary>
        private int _index;

        public int Index
        {
            get => _index;
            set
            {
                if (_index == value) return;
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                // The static string.Equals is an ordinal, case-sensitive comparison that accepts
                // nulls: null to null is skipped, while changing "Tray" to "tray" stores the new
                // value and notifies.
                if(string.Equals(_name, value)) return ;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Kept as free text; nothing here checks its format, or that it differs from MaxCountAddr.
        /// </summary>
        private string _actualCountAddr;

        public string ActualCountAddr
        {
            get => _actualCountAddr;
            set
            {
                if (string.Equals(_actualCountAddr, value)) return;
                _actualCountAddr = value;
                OnPropertyChanged(nameof(ActualCountAddr));
            }
        }

        private string _maxCountAddr;

        public string MaxCountAddr
        {
            get => _maxCountAddr;
            set
            {
                if (string.Equals(_maxCountAddr, value)) return;
                _maxCountAddr = value;
                OnPropertyChanged(nameof(MaxCountAddr));
            }
        }

        /// <summary>
        /// The five flags below are independent: setting one never changes another, so every
        /// combination, such as IsIgnore together with IsPacking, is accepted as given.
        /// </summary>
        private bool _isIgnore;

        public bool IsIgnore
        {
            get => _isIgnore;
            set
            {
                if (_isIgnore == value) return;
                _isIgnore = value;
                OnPropertyChanged(nameof(IsIgnore));
            }
        }

        private bool _isAngle;
        
        public bool IsAngle
        {
            get => _isAngle;
            set
            {
                if(_isAngle==value)return;
                _isAngle = value;
                OnPropertyChanged(nameof(IsAngle));
            }
        }

        private bool _isRotate;

        public bool IsRotate
        {
            get => _isRotate;
            set
            {
                if (_isRotate == value) return;
                _isRotate = value;
                OnPropertyChanged(nameof(IsRotate));
            }
        }

        private bool _isFlip;

        public bool IsFlip
        {
            get => _isFlip;
            set
            {
                if (_isFlip == value) return;
                _isFlip = value;
                OnPropertyChanged(nameof(IsFlip));
            }
        }

        private bool _isPacking;

        public bool IsPacking
        {
            get => _isPacking;
            set
            {
                if (_isPacking == value) return;
                _isPacking = value;
                OnPropertyChanged(nameof(IsPacking));
            }
        }

        private ICommand _updateCommand;

        public ICommand UpdateCommand
        {
            get => _updateCommand;
            set
            {
                // object.Equals falls back to the command type's own Equals, which is reference
                // identity unless that type overrides it, so usually only assigning a different
                // command instance notifies listeners.
                if (Equals(_updateCommand, value)) return;
                _updateCommand = value;
                OnPropertyChanged(nameof(UpdateCommand));
            }
        }

        /// <summary>
        /// CopyCommand and DeleteCommand follow the same rule as UpdateCommand; the model only
        /// stores these commands, and what they do is defined by the code that assigns them.
        /// </summary>
        private ICommand _copyCommand;

        public ICommand CopyCommand
        {
            get => _copyCommand;
            set
            {
                if (Equals(_copyCommand, value)) return;
                _copyCommand = value;
                OnPropertyChanged(nameof(CopyCommand));
            }
        }

        private ICommand _deleteCommand;

        public ICommand DeleteCommand
        {
            get => _deleteCommand; 
            set
            {
                if (Equals(_deleteCommand, value)) return;
                _deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }
    }
}
