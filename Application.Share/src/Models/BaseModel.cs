using CommunityToolkit.Mvvm.ComponentModel;

namespace Application.Share.Models
{
    /// <summary>
    /// 界面模型基类：带主键 Id
    /// </summary>
    public class BaseModel : ObservableObject
    {
        private long _id;

        public long Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }
    }
}
