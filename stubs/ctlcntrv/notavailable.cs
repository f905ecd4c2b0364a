// Stand-in for the dashboard host program's NotAvailable dialog (ctlcntrv): says that the
// feature needs a licence.
using System.Windows;
using System.Windows.Controls;

namespace ControlCenter
{
    public class NotAvailable : Window
    {
        public NotAvailable(DataSource ds)
        {
            DataContext = ds;
            Title = "Not available";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            TextBlock text = new TextBlock();
            text.Margin = new Thickness(20);
            text.Text = "This feature needs a licence.";
            Content = text;
        }
    }
}
