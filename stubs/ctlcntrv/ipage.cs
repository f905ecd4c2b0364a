// Stand-in for the dashboard host program's page interfaces (ctlcntrv): the members that the
// SafeAsm pages implement and call.
using System;
using System.Windows.Media.Imaging;

namespace ControlCenter
{
    public interface IPage
    {
        bool IsChangePossible(ref object page);
        string GetName();
        string GetDescription();
        Array GetLinks();
        BitmapSource GetIcon();
        PagePresenter GetPresenter();
        void Initialize(DataSource ds);
        double GetMaxHeight();
        double GetMaxWidth();
        string GetId();
        void OnActivated(IPage lastPage);
        bool WillActivate();
        void CustomAction(string param);
        bool IsAvailable();
        void LinkFired(byte number);
    }

    public interface IPagePresenter
    {
        void SetLinks(Array links);
    }

    public delegate void PresenterReleaseHandler(IPagePresenter presenter);
}
