/*
 * Holds one production count record as observable properties: an id, a rate text, OK, NG and total
 * counts, and a record time string. Each setter notifies only on a real change. The counts are
 * independent, so setting ModuleOKCount or ModuleNGCount does not update ModuleCount or
 * ModuleOkRate, and callers must keep these consistent themselves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirelin.Wpf.Barcodes.Models
{
    public class ProductionCountModel : ObservableObject
    {
        public long Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// MaxLength(20) is only metadata; the setter does not check it, so a longer string is
        /// still stored and notified unless code that reads the attribute, such as a validator,
        /// rejects it.
        /// </summary>
        [MaxLength(20)]
        public string ModuleOkRate
        {
            get { return _moduleOkRate; }
            set
            {
                if (String.Equals(_moduleOkRate, value, StringComparison.Ordinal))
                    return;
                _moduleOkRate = value;
                OnPropertyChanged();
            }
        }

        public int ModuleOKCount
        {
            get { return _moduleOKCount; }
            set
            {
                if (_moduleOKCount == value)
                    return;
                _moduleOKCount = value;
                OnPropertyChanged();
            }
        }
        public int ModuleNGCount
        {
            get { return _moduleNGCount; }
            set
            {
                if (_moduleNGCount == value)
                    return;
                _moduleNGCount = value;
                OnPropertyChanged();
            }
        }
        public int ModuleCount
        {
            get { return _moduleCount; }
            set
            {
                if (_moduleCount == value)
                    return;
                _moduleCount = value;
                OnPropertyChanged();
            }
        }

        public string RecordTime
        {
            get { return _recordTime; }
            set
            {
                if (String.Equals(_recordTime, value, StringComparison.Ordinal))
                    return;
                _recordTime = value;
                OnPropertyChanged();
            }
        }
        private long _id;
        private string _moduleOkRate;
        private int _moduleOKCount;
        private int _moduleNGCount;
        private int _moduleCount;
        /// <summary>
        /// Filled once, when the instance is created, with local time as a four-digit year, month
        /// and day, then 24-hour time with seconds, so 2:05:09 pm gives the time part 14:05:09. A
        /// later RecordTime assignment replaces it.
        /// </summary>
        private string _recordTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
