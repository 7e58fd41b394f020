/*
 * Holds one layer's orientation options as observable booleans together with a text layer number.
 * Unlike the other models it derives directly from the toolkit's ObservableObject, whose
 * OnPropertyChanged raises PropertyChanged for the given name. Every setter follows the same
 * skip-if-equal pattern, and no setter reads or changes another property.
 */
using CommunityToolkit.Mvvm.ComponentModel;


namespace Application.Config.Models
{
    public class LayerModel:ObservableObject
    {
        private string _layerNo;

        public string LayerNo
        {
            get => _layerNo;
            set
            {
                if(string.Equals(_layerNo, value)) return;
                _layerNo = value;
                OnPropertyChanged(nameof(LayerNo));
            }
        }


        /// <summary>
        /// IsAngle, IsFlip, RotateLeft and RotateRight are not gated by their matching Enabled
        /// flags in this class: each can be set true while AngleEnabled, FlipEnabled or
        /// RotateEnabled is false.
        /// </summary>
        private bool _isAngle;
        public bool IsAngle
        {
            get => _isAngle;
            set
            {
                if(_isAngle == value) return ;
                _isAngle = value;
                OnPropertyChanged(nameof(IsAngle));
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
        /// <summary>
        /// RotateLeft and RotateRight are stored separately, so nothing here stops both from being
        /// true at once; a consumer that needs a single direction must choose between them itself.
        /// </summary>
        private bool _rotateleft;

        public bool RotateLeft
        {
            get => _rotateleft;
            set
            {
                if(_rotateleft == value) return ;
                _rotateleft = value;
                OnPropertyChanged(nameof(RotateLeft));
            }
        }

        private bool _rotateRight;

        public bool RotateRight
        {
            get => _rotateRight;
            set
            {
                if (_rotateRight == value) return;
                _rotateRight = value;
                OnPropertyChanged(nameof(RotateRight));
            }
        }
        /// <summary>
        /// The Enabled flags are plain stored values: changing one raises only its own notification
        /// and leaves the matching option untouched, so disabling rotation keeps RotateLeft or
        /// RotateRight as they were.
        /// </summary>
        private bool _angleEnabled;

        public bool AngleEnabled
        {
            get => _angleEnabled;
            set
            {
                if (_angleEnabled == value) return;
                _angleEnabled = value;
                OnPropertyChanged(nameof(AngleEnabled));
            }
        }

        private bool _flipEnabled;

        public bool FlipEnabled
        {
            get => _flipEnabled;
            set
            {
                if (_flipEnabled == value) return;
                _flipEnabled = value;
                OnPropertyChanged(nameof(FlipEnabled));
            }
        }

        private bool _rotateEnabled;

        public bool RotateEnabled
        {
            get => _rotateEnabled;
            set
            {
                if (_rotateEnabled == value) return;
                _rotateEnabled = value;
                OnPropertyChanged(nameof(RotateEnabled));
            }
        }
    }
}
