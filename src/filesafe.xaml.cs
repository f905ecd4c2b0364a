/*
 * Shows the identified user's file safes in a WPF page and lets them create, scan for, open, lock
 * and stage the removal of safes, and set a backup password. ResetData rebuilds MyFileSafeList
 * from the user's MyFileSafes records. It drops any record whose stored guid no longer matches the
 * guid read from its path. OnActivated calls it whenever the page is shown to an identified user.
 * Delete only stages items in FileSafeListForDelete; OnApplyDeletions later locks them, removes
 * their records, deletes the files and notifies the shell. IsDirty and the staged list together
 * mark unsaved work, which IsChangePossible offers to apply before the page is left, and most
 * handlers return early when DifferentUserLogged is true.
 */
using System;
using QlClr;
using System.IO;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

using ControlCenter;

namespace SafeAsm
{
    /// <summary>
    /// Interaction logic for FileSafe.xaml
    /// </summary>
    public partial class FileSafe : UserControl, IPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Shell call made after each deletion so shell views of the removed path refresh; wEventId
        /// takes an SHCNE value and uFlags an SHCNF value that says how dwItem1 and dwItem2 are
        /// read.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(UInt32 wEventId, UInt32 uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Event flags for wEventId; the code in this class passes only SHCNE_DELETE and
        /// SHCNE_RMDIR.
        /// </summary>
        [Flags] public enum SHCNE : uint
        {
            SHCNE_RENAMEITEM	= 0x00000001, //!< Data is an old and new item name pair
            SHCNE_CREATE		= 0x00000002, //!< Data is the item that was created.
            SHCNE_DELETE		= 0x00000004, //!< Data is the item that was deleted.
            SHCNE_MKDIR			= 0x00000008, //!< Data is the folder that was created.
            SHCNE_RMDIR			= 0x00000010, //!< Data is the folder that was removed.
            SHCNE_MEDIAINSERTED	= 0x00000020, //!< Data is the drive where the media was inserted.
            SHCNE_MEDIAREMOVED	= 0x00000040, //!< Data is the drive where the media was removed.
            SHCNE_DRIVEREMOVED	= 0x00000080, //!< Data is the drive that was removed.
            SHCNE_DRIVEADD		= 0x00000100, //!< Data is the drive that was added.
            SHCNE_NETSHARE		= 0x00000200, //!< Data is the folder that was shared over the network.
            SHCNE_NETUNSHARE	= 0x00000400, //!< Data is the folder that was unshared.
            SHCNE_ATTRIBUTES	= 0x00000800, //!< Data is the item with the attributes that changed.
            SHCNE_UPDATEDIR		= 0x00001000, //!< Data is the folder that needs to be updated.
            SHCNE_UPDATEITEM	= 0x00002000, //!< Data is the item that needs to be updated.
            SHCNE_SERVERDISCONNECT=0x00004000, //!< Data is the drive that was disconnected from the server.
            SHCNE_UPDATEIMAGE	= 0x00008000, //!< Data is the image that needs to be updated.
            SHCNE_DRIVEADDGUI	= 0x00010000, //!< Data is the drive that was added.
            SHCNE_RENAMEFOLDER	= 0x00020000, //!< Data is an old and new folder name pair.
            SHCNE_FREESPACE		= 0x00040000, //!< Data is the drive where the free space is changed.
            SHCNE_EXTENDED_EVENT= 0x04000000,
            SHCNE_ASSOCCHANGED	= 0x08000000, //!< the file type association has changed           SHCNE_ASSOCCHANGED requires SHCNF_IDLIST
            SHCNE_DISKEVENTS	= 0x0002381F,
            SHCNE_GLOBALEVENTS	= 0x0C0581E0,
            SHCNE_ALLEVENTS		= 0x7FFFFFFF,
            SHCNE_INTERRUPT		= 0x80000000,
        }

        /// <summary>
        /// Values for uFlags; only SHCNF_PATHW is passed, so dwItem1 is read as a wide-character
        /// path, which matches the BSTR built in OnApplyDeletions.
        /// </summary>
        public enum SHCNF : int
        {
            SHCNF_IDLIST= 0x0000,
            SHCNF_PATHA = 0x0001,
            SHCNF_PRINTERA = 0x0002,
            SHCNF_DWORD    = 0x0003,
            SHCNF_PATHW    = 0x0005,
            SHCNF_PRINTERW = 0x0006,
            SHCNF_TYPE     = 0x00FF,
            SHCNF_FLUSH    = 0x1000,
            SHCNF_FLUSHNOWAIT  = 0x2000
        }

        /// <summary>
        /// The default is an empty array, so the List copies made in Delete_Click and
        /// NewFileSafe_Click have a non-null source even before ResetData has run.
        /// </summary>
        public static DependencyProperty MyFileSafeListProperty =
            DependencyProperty.Register("MyFileSafeList", typeof(MyFileSafeItem[]), typeof(FileSafe), new PropertyMetadata(new MyFileSafeItem[] {}));  

        /// <summary>
        /// Bound to the list's selected item; the CanExecute handlers only test it for null, while
        /// the command handlers act on every entry in MyFileSafeListView.SelectedItems.
        /// </summary>
        public static DependencyProperty SelectedMyFileSafeProperty =
            DependencyProperty.Register("SelectedMyFileSafe", typeof(MyFileSafeItem), typeof(FileSafe));

        /// <summary>
        /// Set in OnActivated when the identified user's identity differs from BioFrame's current
        /// user; while true, nearly every handler does nothing.
        /// </summary>
        public static DependencyProperty DifferentUserLoggedProperty =
            DependencyProperty.Register("DifferentUserLogged", typeof(bool), typeof(FileSafe));

        /// <summary>
        /// Null means nothing is staged. Delete_Click creates the list on first use, ResetData sets
        /// it back to null, and IsChangePossible treats any non-null value as unsaved work.
        /// </summary>
        public static DependencyProperty FileSafeListForDeleteProperty =
            DependencyProperty.Register("FileSafeListForDelete", typeof(List<MyFileSafeItem>), typeof(FileSafe), new PropertyMetadata(null));

        /// <summary>
        /// Open, Lock and Delete are routed commands wired to their handlers in RegisterCommands.
        /// </summary>
        public static readonly ICommand OpenCmd = new RoutedCommand("Open", typeof(FileSafe));

        public static readonly ICommand LockCmd = new RoutedCommand("Lock", typeof(FileSafe));

        public static readonly ICommand DeleteCmd = new RoutedCommand("Delete", typeof(FileSafe));

        private ObservableCollection<UIElement> _presenters = new ObservableCollection<UIElement>();
        public bool ShowNoBackPwdWarning
        {
            // True for the logged user who has no backup password, and also while there is no
            // DataContext yet. Being computed, it has no change notification of its own, so
            // OnActivated and Apply raise PropertyChanged for it by name.
            get { return !DifferentUserLogged && (DataContext == null || ((DataSource)DataContext).IsUserUsingBackupPassword == false); }
        }

        public bool ShowFullPage
        {
            get { return _showFullPage; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set 
            { 
                _showFullPage = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ShowFullPage"));
            }
}
        public bool IsDirty
        {
            get { return _isDirty; }
            set 
            { 
                _isDirty = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsDirty"));
            }
        }

        public MyFileSafeItem[] MyFileSafeList
        {
            get
            {
                return (MyFileSafeItem[])GetValue(MyFileSafeListProperty);
            }
            set
            {
                SetValue(MyFileSafeListProperty, value);
            }
        }

        public MyFileSafeItem SelectedMyFileSafe
        {
            get
            {
                return (MyFileSafeItem)GetValue(SelectedMyFileSafeProperty);
            }
            set
            {
                SetValue(SelectedMyFileSafeProperty, value);
            }
        }

        public bool DifferentUserLogged
        {
            get
            {
                return (bool)GetValue(DifferentUserLoggedProperty);
            }
            set
            {
                SetValue(DifferentUserLoggedProperty, value);
            }
        }

        public List<MyFileSafeItem> FileSafeListForDelete
        {
            get
            {
                return (List<MyFileSafeItem>)GetValue(FileSafeListForDeleteProperty);
            }
            set
            {
                SetValue(FileSafeListForDeleteProperty, value);
            }
        }
        /// <summary>
        /// Called once from the constructor; each binding pairs an execute handler with the
        /// CanExecute handler that enables it.
        /// </summary>
        private void RegisterCommands()
        {
            CommandBindings.Add(new CommandBinding(OpenCmd, Open_Click, CanOpen));
            CommandBindings.Add(new CommandBinding(LockCmd, Lock_Click, CanLock));
            CommandBindings.Add(new CommandBinding(DeleteCmd, Delete_Click, CanDelete));
        }

        /// <summary>
        /// Opens every selected safe through IdentifiedUser and marks its item unlocked. If one
        /// OpenFileSafe call throws, the loop stops there: earlier items stay marked unlocked,
        /// later ones are not tried, and the error is shown.
        /// </summary>
        void Open_Click(object sender, RoutedEventArgs e)
        {
            if (DifferentUserLogged) return;
            DataSource ds = (DataSource)DataContext;
            try
            {
                foreach (MyFileSafeItem item in MyFileSafeListView.SelectedItems)
                {
                    ds.IdentifiedUser.OpenFileSafe(item.Path);
                    item.IsUnlocked = true;
                }
            }
            catch (Exception error)
            {
                InfraTools.ShowError(null, error);
            }
        }

        /// <summary>
        /// CanExecute starts out false, so if evaluation throws the command simply stays disabled.
        /// </summary>
        void CanOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = !DifferentUserLogged && SelectedMyFileSafe != null;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Same shape as Open_Click: each selected safe is locked in turn, and an exception stops
        /// the loop at that item and shows the error.
        /// </summary>
        void Lock_Click(object sender, RoutedEventArgs e)
        {
            if (DifferentUserLogged) return;
            DataSource ds = (DataSource)DataContext;
            try
            {
                foreach (MyFileSafeItem item in MyFileSafeListView.SelectedItems)
                {
                    ds.IdentifiedUser.LockFileSafe(item.Path);
                    item.IsUnlocked = false;
                }
            }
            catch (Exception error)
            {
                InfraTools.ShowError(null, error);
            }
        }

        void CanLock(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = !DifferentUserLogged && SelectedMyFileSafe != null;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// This only stages the removal. Selected items move into FileSafeListForDelete and out of
        /// the shown list, and nothing is locked or deleted until OnApplyDeletions runs.
        /// </summary>
        void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (DifferentUserLogged) return;
            try
            {
                // An empty selection returns before the staging list is created, so
                // IsChangePossible does not see pending work.
                if (MyFileSafeListView.SelectedItems.Count == 0)
                    return; 
                if (FileSafeListForDelete == null)
                    FileSafeListForDelete = new List<MyFileSafeItem>();
                // The copy gives a resizable list. The new array assigned afterwards is a
                // different value from the stored one, so the dependency property reports a change
                // and bound views update.
                List<MyFileSafeItem> newlist = new List<MyFileSafeItem>(MyFileSafeList);
                // Each selected item is staged and removed from the copy by equality; selecting 2
                // of 5 items leaves a 3-item list and 2 staged items.
                foreach (MyFileSafeItem item in MyFileSafeListView.SelectedItems)
                {
                    FileSafeListForDelete.Add(item);
                    newlist.Remove(item);
                }
                MyFileSafeList = newlist.ToArray();        
            }
            catch (Exception error)
            {
                InfraTools.ShowError(null, error);
            }
        }

        void CanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = !DifferentUserLogged && SelectedMyFileSafe != null;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// The collection is replaced without notification; Initialize raises the Presenters change
        /// after the DataContext is set.
        /// </summary>
        public ObservableCollection<UIElement> Presenters
        {
            get { return _presenters; }
            set { _presenters = value; }
        }

        bool _showFullPage = true;

        public FileSafe()
        {
            InitializeComponent();
            RegisterCommands();
            // The link click is routed to OnBralazoLink, which opens the upgrade page in the
            // browser.
            bralazoLink.Click += delegate { OnBralazoLink(); };
        }

        private void OnBralazoLink()
        {
            // The policy value falls back to the default URL. For a language whose culture name is
            // "de", CreateSpecificCulture yields "de-DE", giving url + "?lang=de-DE".
            CultureInfo ci = new CultureInfo(UnmanagedUtils.InfraGetLangId());
            string url = InfraTools.GetPolicy<string>(Constants.UpgradeWebPage, Constants.UpgradeWebPageDefault);
            System.Diagnostics.Process.Start( url + string.Format("?lang={0}", CultureInfo.CreateSpecificCulture(ci.Name).Name) );
        }

        /// <summary>
        /// Accepts link numbers but does nothing with them.
        /// </summary>
        public void LinkFired(byte number)
        {
        }

        bool _isDirty = false;
        /// <summary>
        /// Asks before the page is left when there are unsaved password edits or staged removals.
        /// Yes applies staged deletions first, then, if the password is dirty, returns Apply's
        /// result so failed validation keeps the user on the page. No leaves without saving. Cancel
        /// or a closed box returns false.
        /// </summary>
        public bool IsChangePossible(ref object page)
        {
            if (_isDirty || FileSafeListForDelete != null)
            {
                switch (MessageBox.Show(Application.Current.MainWindow, InfraTools.GetString("SavePageConirm"), InfraTools.GetString("Caption"), MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        if (FileSafeListForDelete != null)
                            OnApplyDeletions(null, null);
                        if (_isDirty)
                            return Apply();
                        break;
                    case MessageBoxResult.Cancel:
                        return false;
                    default:
                        return false;
                }
            }
            return true;
        }

        public string GetName()
        {
            return InfraTools.GetString("FileSafe");
        }

        public string GetDescription()
        {
            return InfraTools.GetString("FileSafeDesc");
        }

        public Array GetLinks()
        {
            // Ten null entries.
            return new string[10];
        }

        public BitmapSource GetIcon()
        {
            BitmapImage icon = new BitmapImage();
            icon.BeginInit();
            // The icon is loaded from the current skin folder, so it changes with the skin path.
            icon.UriSource = new Uri(Skin.GetSkinPath() + "/caflsafe.png", UriKind.RelativeOrAbsolute);
            icon.EndInit();
            return icon; 
        }

        public PagePresenter GetPresenter()
        {
            PagePresenter Presenter = new PagePresenter();
            Presenter.ChildPage = this;
            return Presenter;
        }


        /// <summary>
        /// Must run before activation: every handler casts DataContext to DataSource.
        /// </summary>
        public void Initialize(DataSource ds)
        {
            DataContext = ds;
            OnPropertyChanged(new PropertyChangedEventArgs("Presenters"));
        }


        /// <summary>
        /// Moves keyboard focus to a helper button whenever visibility changes.
        /// </summary>
        void OnVisibilityChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            FocusHelper.Focus(FocusHelperButton);
        }
        
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if(PropertyChanged!=null)
                PropertyChanged(this, e);
        }

        #endregion


        #region IPage Members

        public virtual double GetMaxHeight()
        {
            // Enable layout to happen on this page
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Return what size this page wants to be
            return this.DesiredSize.Height; 
        }

        public virtual double GetMaxWidth()
        {
            // Enable layout to happen on this page
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Return what size this page wants to be
            return this.DesiredSize.Width;
        }

        public virtual string GetId()
        {
            return "FileSafe";
        }

        public virtual void OnActivated(IPage lastPage)
        {
            DataSource ds = (DataSource)DataContext;
            
            // Under the process name "pgloader" without the full version, only the reduced page is
            // shown and nothing else is loaded.
            if (ds.ProcessName == "pgloader" && ds.IsFullVersion == false)
                ShowFullPage = false;
            else
                ShowFullPage = true;
            if (!ShowFullPage)
                return;

            // Under "pgloader" in the full version with no user yet, the current user is verified,
            // and a failed verification shuts the application down.
            if (ds.IdentifiedUser == null && ds.ProcessName == "pgloader" && ds.IsFullVersion == true)
            {
                ds.IdentifiedUser = ds.BioFrame.CurrentUser.Verify();
                if (ds.IdentifiedUser == null)
                    Application.Current.Shutdown();
            }

            // Updated only when a user is identified; otherwise the previous value stays.
            if (ds.IdentifiedUser != null)
                DifferentUserLogged = ds.IdentifiedUser.UserIdentity != ds.BioFrame.CurrentUser;

            ds.Instructions = "";
            try
            {
                // Entries take the form "/Name|Id/" separated by carriage returns, with a blank
                // line after StartPage. Applications is listed only when that page will activate.
                // If any GetPage call throws, the whole expression fails before assignment and
                // Links keeps its old value.
                ds.Links = "/" + ds.GetPage("StartPage").GetName() + "|StartPage/" + "\r" +
                         "\r" + "/" + ds.GetPage("Identity").GetName() + "|Identity/" + "\r" +
                         "/" + (ds.GetPage("Applications").WillActivate() ? ds.GetPage("Applications").GetName() + "|Applications/" + "\r" + "/" : "") +
                         ds.GetPage("Settings").GetName() + "|Settings/" + "\r" +
                         "/" + ds.GetPage("Help").GetName() + "|Help/";
            }
            catch (Exception)
            {

            }
            
            // Both password boxes are cleared on each activation so typed text does not carry over
            // between visits.
            UserPassword.Clear();
            UserPassword2.Clear();
            OnPropertyChanged(new PropertyChangedEventArgs("ShowNoBackPwdWarning"));
            OnPropertyChanged(new PropertyChangedEventArgs("ShowFullPage"));
            if (ds.IdentifiedUser != null)
                ResetData();
        }

        /// <summary>
        /// Rebuilds the shown list from the user's records and clears staged deletions. Records
        /// whose path no longer carries the stored guid are removed. Records still lacking an
        /// updated backup password get one. The record list is handed back to the user only if one
        /// of these changes happened.
        /// </summary>
        private void ResetData()
        {
            if (DifferentUserLogged) return;
            FileSafeListForDelete = null;
            DataSource ds = (DataSource)DataContext;
            List<MyFileSafeRecord> RecordList = ds.IdentifiedUser.MyFileSafes;
            List<MyFileSafeRecord> RemoveList = new List<MyFileSafeRecord>();
            List<MyFileSafeItem> newlist = new List<MyFileSafeItem>();
            bool Dirty = false;
            foreach (MyFileSafeRecord record in RecordList)
            {
                // The guid is read now from the path and compared with the stored one; on a
                // mismatch the record is queued for removal and not shown.
                byte[] guid = ds.IdentifiedUser.GetFileSafeGuid(record.mPath);
                MyFileSafeItem item = new MyFileSafeItem(record.mPath, record.mGuid, record.mBackupPasswordUpdated, false);
                bool add = true;
                if (InfraTools.IsByteArrayEqual(guid, record.mGuid))
                {
                    // A matching record without an updated backup password is updated now; on
                    // success the record, the item and Dirty are all set, so the flag is written
                    // back below.
                    if (!record.mBackupPasswordUpdated)
                    {
                        if (ds.IdentifiedUser.UpdateFileSafePassword(record.mPath))
                        {
                            record.mBackupPasswordUpdated = true;
                            item.IsPasswordUpdated = true;
                            Dirty = true;
                        }
                    }
                    // Unlock state is queried only for matching records; other items keep the
                    // false given to the constructor.
                    item.IsUnlocked = ds.IdentifiedUser.IsFileSafeUnlocked(record.mPath);
                }
                else
                {
                    RemoveList.Add(record);
                    Dirty = true;
                    add = false;
                }
                // Paths ending in psqlsa.swp are hidden from the list, but their records are kept
                // unless the guid check above already removed them.
                if (record.mPath.EndsWith("psqlsa.swp", StringComparison.CurrentCultureIgnoreCase) == true)
                    add = false;
                if (add)
                    newlist.Add(item);
            }
            MyFileSafeList = newlist.ToArray();
            // Removals are made on RecordList after the loop, since removing inside the foreach
            // would break its enumeration.
            if (Dirty)
            {
                foreach (MyFileSafeRecord recordToDel in RemoveList)
                {
                    RecordList.Remove(recordToDel);
                }
                ds.IdentifiedUser.MyFileSafes = RecordList;
            }
        }

        public virtual bool WillActivate()
        {
            return true;
        }

        public virtual void CustomAction(string param)
        {
        }

        public virtual bool IsAvailable()
        {
            return true;
        }
        #endregion // IPage Members


        /// <summary>
        /// The licence check comes before the DifferentUserLogged check, so without a valid licence
        /// NotAvailable is shown to any user.
        /// </summary>
        void NewFileSafe_Click(object sender, RoutedEventArgs e)
        {
            DataSource ds = (DataSource)DataContext;
            if (!ds.IsValidLicense)
            {
                NotAvailable wnd = new NotAvailable(ds);
                wnd.Owner = Application.Current.MainWindow;
                wnd.ShowDialog();
                return;
            }
            if (DifferentUserLogged) return;
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.FileName = InfraTools.GetString("NewFileSafe");
            dialog.DefaultExt = ".uea" ;
            dialog.Filter = InfraTools.GetString("FilterUEA");
            dialog.OverwritePrompt = true;
            dialog.ValidateNames = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The old guid is read before CreateFileSafe so that an existing safe at the
                // chosen path, which OverwritePrompt allows, can be recognised. With none, a new
                // item is appended. Otherwise the shown item carrying the old guid is updated in
                // place. If no item carries it, nothing is added.
                byte[] oldGuid = ds.IdentifiedUser.GetFileSafeGuid(dialog.FileName);
                byte[] guid = ds.IdentifiedUser.CreateFileSafe(dialog.FileName);
                List<MyFileSafeItem> newlist = new List<MyFileSafeItem>(MyFileSafeList);
                MyFileSafeItem item = new MyFileSafeItem(dialog.FileName, guid, true, true);
                if (oldGuid == null)
                {
                    newlist.Add(item);   
                }
                else
                {
                    foreach (MyFileSafeItem oitem in newlist)
                    {
                        if (InfraTools.IsByteArrayEqual(oitem.Guid, oldGuid))
                        {
                            oitem.Guid = guid;
                            oitem.Path = dialog.FileName;
                            oitem.IsUnlocked = true;
                            oitem.IsPasswordUpdated = true;
                            break;
                        }
                    }
                }
                MyFileSafeList = newlist.ToArray();
            }
            // Focus returns to the list whether or not the dialog was confirmed.
            FocusHelper.Focus(ListFocusHelperButton);
        }

        void Scan_Click(object sender, RoutedEventArgs e)
        {
            if (DifferentUserLogged) return;
            FolderBrowser dialog = new FolderBrowser();
            dialog.Title = InfraTools.GetString("FileSafeScanDescr");
            // Only file-system folders can be picked, and no New Folder button is offered.
            dialog.Flags = FolderBrowser.BrowseFlags.BIF_NEWDIALOGSTYLE | FolderBrowser.BrowseFlags.BIF_NONEWFOLDERBUTTON | FolderBrowser.BrowseFlags.BIF_RETURNONLYFSDIRS | FolderBrowser.BrowseFlags.BIF_STATUSTEXT;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // ScanProgress runs modally on the chosen folder for the identified user;
                // ResetData then reloads so any change to the user's records appears.
                ScanProgress form = new ScanProgress();

                form.Owner = Application.Current.MainWindow;
                form.ScanPath = dialog.DirectoryPath;
                form.User = ((DataSource)DataContext).IdentifiedUser;
                form.ShowDialog();
                ResetData();
            }
        }

        /// <summary>
        /// Any key event routed here marks the page dirty, without checking what changed.
        /// </summary>
        private void OnChange(object sender, KeyEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Checks run in order: empty, mismatch, then short length. For example "abc" typed twice
        /// passes the first two checks, but its length 3 is below 6, so the user must confirm; No
        /// returns false and nothing is saved.
        /// </summary>
        private bool Apply()
        {
            DataSource ds = (DataSource)DataContext;
            if (UserPassword.Password == String.Empty)
            {
                MessageBox.Show(Application.Current.MainWindow, InfraTools.GetString("PasswordEmpty"), InfraTools.GetString("Caption"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (!(UserPassword.Password.Equals(UserPassword2.Password)))
            {
                MessageBox.Show(Application.Current.MainWindow, InfraTools.GetString("PasswordNoMatch"), InfraTools.GetString("Caption"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if ((UserPassword.Password.Length < 6) && (MessageBox.Show(Application.Current.MainWindow, InfraTools.GetString("PasswordShortWarn"), InfraTools.GetString("Caption"), MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes))
            {
                return false;
            }
            // Only after validation is the backup password stored, the flag set and the warning
            // refreshed; AutoExportUser runs only if it can execute.
            ds.IdentifiedUser.BackupPassword = UserPassword.Password;
            ds.IsUserUsingBackupPassword = true;
            OnPropertyChanged(new PropertyChangedEventArgs("ShowNoBackPwdWarning"));
            if (MainWindow.AutoExportUser.CanExecute(null))
                MainWindow.AutoExportUser.Execute(null);
            return true;
        }

        void OnApply(object sender, RoutedEventArgs e)
        {
            // A failed Apply keeps the page dirty so IsChangePossible asks again; ResetData runs
            // either way.
            IsDirty = !Apply();
            ResetData();
            FocusHelper.Focus(FocusHelperButton);
            
        }

        void LockAll_Click(object sender, RoutedEventArgs e)
        {
            if (DifferentUserLogged) return;
            DataSource ds = (DataSource)DataContext;
            try
            {
                // Item lock states come from IsFileSafeUnlocked, so the list is rebuilt after
                // LockAll instead of editing items.
                ds.IdentifiedUser.LockAll();
                ResetData();
            }
            catch (Exception error)
            {
                InfraTools.ShowError(null, error);
            }
        }

        void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (DifferentUserLogged) return;
            ResetData();
        }

        void MyFileSafeListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element until it reaches the list view.
            // Only a click inside a row opens, and then Open_Click acts on the whole selection,
            // not just the clicked row.
            DependencyObject dep = e.OriginalSource as DependencyObject;
            if (dep == null) return;
            while (dep != null && dep != MyFileSafeListView)
            {
                if (dep is ListViewItem) 
                {
                    Open_Click(sender, e);
                    return;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }

        /// <summary>
        /// Performs the removals staged by Delete_Click and expects FileSafeListForDelete to hold
        /// them; IsChangePossible calls it only when the list is non-null.
        /// </summary>
        void OnApplyDeletions(object sender, RoutedEventArgs e)
        {
            if (DifferentUserLogged) return;
            DataSource ds = (DataSource)DataContext;
            try
            {
                // For each staged item the safe is locked first. Only the first record matching
                // both path and guid is removed; the break also ends the foreach before the
                // changed list is enumerated again. The file is then deleted and the shell
                // notified.
                List<MyFileSafeRecord> newlist = ds.IdentifiedUser.MyFileSafes;
                foreach (MyFileSafeItem item in FileSafeListForDelete)
                {
                    ds.IdentifiedUser.LockFileSafe(item.Path);
                    foreach (MyFileSafeRecord record in newlist)
                    {
                        if (record.mPath == item.Path && InfraTools.IsByteArrayEqual(record.mGuid, item.Guid))
                        {
                            newlist.Remove(record);
                            break;
                        }
                    }
                    System.IO.File.Delete(item.Path);
                    // The BSTR gives the shell a pointer to a wide-character copy of the path; it
                    // is freed right after the notification.
                    IntPtr buffer = Marshal.StringToBSTR(item.Path);

                    // A path ending in ".uea" is reported to the shell as a deleted file. Any
                    // other path is reported as a removed folder.
                    if (item.Path.EndsWith(".uea", StringComparison.CurrentCultureIgnoreCase))
                        SHChangeNotify((UInt32)(SHCNE.SHCNE_DELETE),
                                            (UInt32)(SHCNF.SHCNF_PATHW),
                                            buffer, IntPtr.Zero);
                    else
                        SHChangeNotify((UInt32)(SHCNE.SHCNE_RMDIR),
                                            (UInt32)(SHCNF.SHCNF_PATHW),
                                            buffer, IntPtr.Zero);
                    Marshal.FreeBSTR(buffer);
                }
                // The record list is handed back once, after every item is done; ResetData then
                // clears the staged list and rebuilds the view.
                ds.IdentifiedUser.MyFileSafes = newlist;
                ResetData();
            }
            catch (Exception error)
            {
                // On failure the error is shown and ResetData still clears the staged list and
                // reloads from the records. Any remaining staged items leave staging and show
                // again if their records still match.
                InfraTools.ShowError(null, error);
                ResetData();
            }
            FocusHelper.Focus(ListFocusHelperButton);
        }
    }

}
