// Stand-in for the dashboard host program's MainWindow (ctlcntrv): the instructions, the links
// and the current page of a DataSource.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlCenter
{
    public class MainWindow : Window
    {
        // Nothing binds this command in the stand-in, so it can never execute.
        public static readonly ICommand AutoExportUser = new RoutedCommand("AutoExportUser", typeof(MainWindow));

        private DataSource _ds;
        private StackPanel _links = new StackPanel();

        public MainWindow(DataSource ds)
        {
            _ds = ds;
            DataContext = ds;
            Title = "SafeAsm";
            Width = 800;
            Height = 600;
            TextBlock instructions = new TextBlock();
            instructions.TextWrapping = TextWrapping.Wrap;
            instructions.SetBinding(TextBlock.TextProperty, "Instructions");
            ContentControl page = new ContentControl();
            page.SetBinding(ContentControl.ContentProperty, "CurrentPage");
            DockPanel.SetDock(instructions, Dock.Top);
            DockPanel.SetDock(_links, Dock.Left);
            DockPanel panel = new DockPanel();
            panel.Children.Add(instructions);
            panel.Children.Add(_links);
            panel.Children.Add(page);
            Content = panel;
            ShowLinks();
            ds.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Links")
                    ShowLinks();
            };
        }

        /// <summary>
        /// Links holds entries "/name|id/" separated by "\r"; an empty entry is a gap.
        /// </summary>
        private void ShowLinks()
        {
            _links.Children.Clear();
            foreach (string entry in _ds.Links.Split('\r'))
            {
                if (entry.Length == 0)
                {
                    _links.Children.Add(new Separator());
                    continue;
                }
                string[] parts = entry.Trim('/').Split('|');
                string id = parts[1];
                Button link = new Button();
                link.Content = parts[0];
                link.Click += delegate { _ds.CurrentPage = _ds.GetPage(id); };
                _links.Children.Add(link);
            }
        }
    }
}
