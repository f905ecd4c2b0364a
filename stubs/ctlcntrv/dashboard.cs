// Stand-in for the dashboard host program's Dashboard (ctlcntrv): shows the Presenters of the
// page (the UserControl) it sits in.
using System.Windows.Controls;
using System.Windows.Data;

namespace ControlCenter
{
    public class Dashboard : ItemsControl
    {
        public Dashboard()
        {
            Binding presenters = new Binding("Presenters");
            presenters.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(UserControl), 1);
            SetBinding(ItemsSourceProperty, presenters);
        }
    }
}
