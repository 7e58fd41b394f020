/*
 * Describes one ingredient entry of a project as text fields for angle, rotate, flip, layer number
 * and layout type, plus a long project id. Each setter stores the value and notifies only when it
 * changes. Every descriptive field is a string, so values such as a layer number are neither
 * parsed nor validated here.
 */
using Application.Share.Models;

namespace Application.Config.Models
{
    public class IngredientModel:BaseModel
    {
        private long _projectId;

        /// <summary>
        /// A long, whereas IngredientCatelogModel and IngredientIgnoreModel hold ProjectId as int,
        /// so copying an id into those models needs a narrowing conversion.
        /// </summary>
        public long ProjectId
        {
            get => _projectId;
            set
            {
                if(_projectId == value) return;
                _projectId = value;
                OnPropertyChanged(nameof(ProjectId));
            }
        }

        private string _angle;

        public string Angle
        {
            get => _angle;
            set
            {
                // Ordinal, case-sensitive and null-aware comparison: null to "" counts as a change
                // and notifies, while assigning the same text again does not. The same rule holds
                // for Rotate, Flip, LayerNo and LayoutType.
                if(string.Equals(_angle, value))return;
                _angle = value;
                OnPropertyChanged(nameof(Angle));
            }
        }

        private string _rotate;

        public string Rotate
        {
            get => _rotate;
            set
            {
                if(string.Equals(_rotate , value)) return;
                _rotate = value;
                OnPropertyChanged(nameof(Rotate));
            }
        }

        private string _flip;

        public string Flip
        {
            get => _flip;
            set
            {
                if (string.Equals(_flip, value)) return;
                _flip = value;
                OnPropertyChanged(nameof(Flip)); 
            }
        }

        private string _layerNo;

        public string LayerNo
        {
            get => _layerNo;
            set
            {
                if (string.Equals(_layerNo, value)) return;
                _layerNo = value;
                OnPropertyChanged(nameof(LayerNo));
            }
        }

        private string _layoutType;

        public string LayoutType
        {
            get => _layoutType;
            set
            {
                if (string.Equals(_layoutType, value)) return;
                _layoutType = value;
                OnPropertyChanged(nameof(LayoutType));
            }
        }
    }
}
