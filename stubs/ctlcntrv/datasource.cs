// Stand-in for the dashboard host program's DataSource (ctlcntrv): the pages, the navigation
// between them and the host's state that the pages read. It has no licence store: the licence
// answers are always false.
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using QlClr;

namespace ControlCenter
{
    public class DataSource : INotifyPropertyChanged
    {
        private Dictionary<string, IPage> _pages = new Dictionary<string, IPage>();
        private IPage _currentPage;
        private string _instructions = "";
        private string _links = "";
        private BioFrame _bioFrame = new BioFrame();

        public void AddPage(IPage page)
        {
            _pages[page.GetId()] = page;
        }

        public IPage GetPage(string id)
        {
            IPage page;
            _pages.TryGetValue(id, out page);
            return page;
        }

        /// <summary>
        /// A page whose WillActivate is false is not entered, and the current page may refuse to
        /// be left; otherwise the new page is activated with the page it follows.
        /// </summary>
        public IPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (!value.WillActivate())
                    return;
                object next = value;
                if (_currentPage != null && !_currentPage.IsChangePossible(ref next))
                    return;
                IPage lastPage = _currentPage;
                _currentPage = value;
                value.OnActivated(lastPage);
                OnPropertyChanged("CurrentPage");
            }
        }

        public string Instructions
        {
            get { return _instructions; }
            set
            {
                _instructions = value;
                OnPropertyChanged("Instructions");
            }
        }

        public string Links
        {
            get { return _links; }
            set
            {
                _links = value;
                OnPropertyChanged("Links");
            }
        }

        public IdentifiedUser IdentifiedUser { get; set; }

        public BioFrame BioFrame
        {
            get { return _bioFrame; }
        }

        public string ProcessName
        {
            get { return Process.GetCurrentProcess().ProcessName; }
        }

        public bool IsUserEnrolled
        {
            get { return IdentifiedUser != null; }
        }

        public bool IsUserUsingBackupPassword { get; set; }

        public bool IsValidLicense
        {
            get { return false; }
        }

        public bool IsFullVersion
        {
            get { return false; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
