using System;
using System.Windows;
using ControlCenter;
using SafeAsm;

namespace SafeAsmHost
{
    /// <summary>
    /// Does the host program's part: creates the pages, hands them the DataSource and shows them.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            app.Resources.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(new Uri("/SafeAsm;component/strings.xaml", UriKind.Relative)));

            DataSource ds = new DataSource();
            ds.IdentifiedUser = ds.BioFrame.CurrentUser.Verify();

            HostPage startPage = new HostPage("StartPage");
            Encrypted encrypted = new Encrypted();
            IPage[] pages = new IPage[] { startPage, new FileSafe(), encrypted,
                new HostPage("Identity"), new HostPage("Applications"), new HostPage("Settings"), new HostPage("Help") };
            foreach (IPage page in pages)
                ds.AddPage(page);
            // Encrypted pushes its links to the presenters it has handed out when it is initialized.
            startPage.Presenters.Add(encrypted.GetPresenter());
            foreach (IPage page in pages)
                page.Initialize(ds);

            ds.CurrentPage = startPage;
            app.Run(new MainWindow(ds));
        }
    }
}
