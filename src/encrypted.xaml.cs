/*
 * A dashboard page that gathers the FileSafe and PersonalSafe sub-pages into a bindable list of
 * presenters and offers their names as numbered links. Initialize sets DataContext, so it must run
 * before LinkFired, OnActivated or WillActivate, which all cast DataContext to DataSource. Each
 * presenter handed out by GetPresenter is tracked until it raises OnRelease, so Initialize can
 * push the rebuilt link array to every live presenter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ControlCenter;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace SafeAsm
{
	/// <summary>
	/// Encrypted section in Dashboard that hosts FileSafe and theoretically PersonalSafe.
	/// </summary>
	public partial class Encrypted : UserControl, IPage, INotifyPropertyChanged
	{
	    /// <summary>
	    /// Kept in the same order as _links, so a link number is also the index of the matching
	    /// presenter.
	    /// </summary>
	    private ObservableCollection<UIElement> _presenters = new ObservableCollection<UIElement>();
	    public ObservableCollection<UIElement> Presenters 
	        { get { return _presenters; } set { _presenters = value; } }
	    
	    /// <summary>
	    /// Presenters of this page that are still in use; Initialize sends each of them the new
	    /// links.
	    /// </summary>
	    private List<IPagePresenter> _pagePresenters = new List<IPagePresenter>();
		
		/// <summary>
		/// Ten slots; entries past the available sub-pages stay null.
		/// </summary>
		private string[] _links = new string[10];

	    
		public Encrypted()
		{
			InitializeComponent();
		}
		
		public void LinkFired(byte number)
		{
			DataSource ds = (DataSource)DataContext;
			// Numbers past the end are ignored: with only FileSafe present, number 0 opens
			// FileSafe's page and number 1 does nothing.
			if(_presenters.Count > number)
				ds.CurrentPage = ((PagePresenter)_presenters[number]).ChildPage;
		}

		//IPage
		public bool IsChangePossible(ref Object page)
		{
			return true;
		}
		
		public string GetName()
		{
			return InfraTools.GetString("Encrypted");
		}
		
		public string GetDescription()
		{
			return InfraTools.GetString("EncryptedDesc");
		}
		
		public Array GetLinks()
		{
			return _links;
		}
		
		public BitmapSource GetIcon()
		{
			BitmapImage icon = new BitmapImage();
			icon.BeginInit();
			icon.UriSource = new Uri(Skin.GetSkinPath() + "/caencrpt.png", UriKind.RelativeOrAbsolute);
			icon.EndInit();
			return icon;
		}
		
        public PagePresenter GetPresenter()
        {
            PagePresenter pp = new PagePresenter();
            pp.ChildPage = this;
			// Removing the presenter on release stops later Initialize calls from sending links to
			// it.
			pp.OnRelease += delegate(IPagePresenter presenter)
                { _pagePresenters.Remove(presenter); };
            _pagePresenters.Add(pp);
            return pp;
        }
		
		public void Initialize(DataSource ds)
		{
			DataContext = ds;
			// A new array is built on each call, and live presenters get it through SetLinks
			// below.
			_links = new string[10];
			int count = 0;
			Presenters.Clear();
			if(ds.GetPage("FileSafe") != null)
			{
				Presenters.Add(ds.GetPage("FileSafe").GetPresenter());
				_links[count++] = ds.GetPage("FileSafe").GetName();
			}
			// PersonalSafe is shown only if the page exists and the PersonalSafeDisabled policy
			// reads 0, with 0 passed as the fallback value.
			if(ds.GetPage("PersonalSafe") != null && InfraTools.GetPolicy<int>("PersonalSafeDisabled", 0) == 0)
			{
				Presenters.Add(ds.GetPage("PersonalSafe").GetPresenter());
				_links[count++] = ds.GetPage("PersonalSafe").GetName();
			}
			foreach(IPagePresenter pp in _pagePresenters)
			{
				pp.SetLinks(_links);
			}
			// Tells bindings that the Presenters list was rebuilt.
			OnPropertyChanged(new PropertyChangedEventArgs("Presenters"));
		}
		
        private void OnVisibilityChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            FocusHelper.Focus(dash);
        }
        
        //data binding
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

		public virtual double GetMaxHeight()
 {
  // Measuring with unbounded space yields the control's natural size.
  this.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
  return this.DesiredSize.Height;
 }
		
		public virtual double GetMaxWidth()
		{
			this.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
			return this.DesiredSize.Width;
		}

		public virtual string GetId()
		{
			return "Encrypted";
		}

		public virtual void OnActivated(IPage lastPage)
		{
			DataSource ds = (DataSource)DataContext;
			ds.Instructions = InfraTools.GetString("EncryptedInstr");
			// Entries take the form /name|id/ and are separated by \r. GetName is called on each
			// result directly, so all five pages must exist.
			ds.Links = "/"
				+ ds.GetPage("StartPage").GetName() + "|StartPage/\r\r/"
				+ ds.GetPage("Identity").GetName() + "|Identity/\r/"
				+ ds.GetPage("Applications").GetName() + "|Applications/\r/"
				+ ds.GetPage("Settings").GetName() + "|Settings/\r/"
				+ ds.GetPage("Help").GetName() + "|Help/";
		}

		public virtual bool WillActivate()
		{
			DataSource ds = (DataSource)DataContext;
			// disable the button all together, when the user is not enrolled
		    if (!ds.IsUserEnrolled)
            {
                return false;
            }
            return true;
	    }

		public virtual void CustomAction(string param)
		{
		}

		public virtual bool IsAvailable()
		{
			return true;
		}
    }
}
