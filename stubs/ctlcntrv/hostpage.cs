// Stand-in for the dashboard host program's own pages (StartPage, Identity, Applications,
// Settings, Help): a plain page that shows its Presenters on a Dashboard.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ControlCenter
{
    public class HostPage : UserControl, IPage
    {
        private string _id;
        private ObservableCollection<UIElement> _presenters = new ObservableCollection<UIElement>();

        public HostPage(string id)
        {
            _id = id;
            Content = new Dashboard();
        }

        public ObservableCollection<UIElement> Presenters
        {
            get { return _presenters; }
        }

        public bool IsChangePossible(ref object page)
        {
            return true;
        }

        public string GetName()
        {
            return _id;
        }

        public string GetDescription()
        {
            return _id;
        }

        public Array GetLinks()
        {
            return new string[0];
        }

        public BitmapSource GetIcon()
        {
            return null;
        }

        public PagePresenter GetPresenter()
        {
            return null;
        }

        public void Initialize(DataSource ds)
        {
            DataContext = ds;
        }

        public double GetMaxHeight()
        {
            return ActualHeight;
        }

        public double GetMaxWidth()
        {
            return ActualWidth;
        }

        public string GetId()
        {
            return _id;
        }

        public void OnActivated(IPage lastPage)
        {
            DataSource ds = (DataSource)DataContext;
            ds.Instructions = "";
            ds.Links = "/StartPage|StartPage/\r\r/Identity|Identity/\r/Applications|Applications/\r/Settings|Settings/\r/Help|Help/";
        }

        public bool WillActivate()
        {
            return true;
        }

        public void CustomAction(string param)
        {
        }

        public bool IsAvailable()
        {
            return true;
        }

        public void LinkFired(byte number)
        {
        }
    }
}
