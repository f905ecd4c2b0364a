using System.ComponentModel;

namespace SafeAsm
{
    /// <summary>
    /// One row of the File Safe list. Path and IsUnlocked raise their changes, so that the list
    /// follows what Open, Lock and New set on a listed item.
    /// </summary>
    public class MyFileSafeItem : INotifyPropertyChanged
    {
        private string _path;
        private bool _isUnlocked;

        public MyFileSafeItem(string path, byte[] guid, bool passwordUpdated, bool unlocked)
        {
            _path = path;
            Guid = guid;
            IsPasswordUpdated = passwordUpdated;
            _isUnlocked = unlocked;
        }

        public byte[] Guid { get; set; }

        public bool IsPasswordUpdated { get; set; }

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Path"));
            }
        }

        public bool IsUnlocked
        {
            get { return _isUnlocked; }
            set
            {
                _isUnlocked = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsUnlocked"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
