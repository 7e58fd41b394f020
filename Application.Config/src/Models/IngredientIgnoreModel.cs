/*
 * Records one tray-number entry for a project with an integer ignore value, and each property
 * notifies listeners only when its value actually changes. TrayNo and IgnoreEnabled accept any
 * integer, including zero or negatives, without checks. IgnoreEnabled is compared as an integer,
 * so changing it from 1 to 2 notifies.
 */
using Application.Share.Models;


namespace Application.Config.Models
{
    public class IngredientIgnoreModel:BaseModel
    {
        private int _projectId;

        public int ProjectId
        {
            get => _projectId;
            set
            {
                if (_projectId == value) return;
                _projectId = value;
                OnPropertyChanged(nameof(ProjectId));
            }
        }

        private int _trayNo;

        public int TrayNo
        {
            get => _trayNo;
            set
            {
                if (_trayNo == value) return;
                _trayNo = value;
                OnPropertyChanged(nameof(TrayNo));
            }
        }

        private int _ignoreEnabled;

        public int IgnoreEnabled
        {
            get => _ignoreEnabled;
            set
            {
                if (_ignoreEnabled == value) return;
                _ignoreEnabled = value;
                OnPropertyChanged(nameof(IgnoreEnabled));
            }
        }
    }
}
