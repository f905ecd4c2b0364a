// Stand-in for the dashboard host program's PagePresenter (ctlcntrv): a page's icon and name,
// which open the page, and the page's links below them.
using System;
using System.Windows.Controls;

namespace ControlCenter
{
    public class PagePresenter : StackPanel, IPagePresenter
    {
        private IPage _childPage;
        private Button _pageButton = new Button();

        // The stand-in releases no presenter, so it never raises this.
#pragma warning disable 67
        public event PresenterReleaseHandler OnRelease;
#pragma warning restore 67

        public PagePresenter()
        {
            _pageButton.Click += delegate { ((DataSource)DataContext).CurrentPage = _childPage; };
            Children.Add(_pageButton);
        }

        public IPage ChildPage
        {
            get { return _childPage; }
            set
            {
                _childPage = value;
                Image icon = new Image();
                icon.Source = value.GetIcon();
                icon.Width = 32;
                icon.Height = 32;
                TextBlock name = new TextBlock();
                name.Text = value.GetName();
                StackPanel face = new StackPanel();
                face.Orientation = Orientation.Horizontal;
                face.Children.Add(icon);
                face.Children.Add(name);
                _pageButton.Content = face;
            }
        }

        public void SetLinks(Array links)
        {
            Children.RemoveRange(1, Children.Count - 1);
            for (int i = 0; i < links.Length; i++)
            {
                if (links.GetValue(i) == null)
                    continue;
                byte number = (byte)i;
                Button link = new Button();
                link.Content = links.GetValue(i);
                link.Click += delegate { _childPage.LinkFired(number); };
                Children.Add(link);
            }
        }
    }
}
