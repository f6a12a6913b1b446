using System.ComponentModel;
using System.Windows;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel;

namespace PRIRORA.FrontPanel.Controls.MixSelect
{
	public partial class MixSelectPanel
	{
		public MixSelectPanel() //The constructor
		{
			InitializeComponent();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			IsVisibleChanged += OnIsVisibleChanged;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			//Make sure we're not in design mode:
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}

			//Hook up the details window.
			var hWnd = new System.Windows.Interop.WindowInteropHelper(App.DetailsWindow).Handle;
			// The host embeds the details window by its native handle, taken on every load.
			DetailsWindowHost.SetGuestWindow(hWnd);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			//Close the details window.
			if (App.DetailsWindow != null)
			{
				// Unloading is the only place here that closes the window; the other handlers only
				// show or hide it.
				App.DetailsWindow.TryClose();
			}
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			bool isVisible = (bool) e.NewValue;
			//Show or hide the details window:
			DetailsWindowHost.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
			if (App.DetailsWindow != null)
			{
				if (isVisible)
				{
					//Open
					App.DetailsWindow.TryShow();
					// Closing is blocked only while the panel is visible, and hiding lifts the
					// block.
					App.DetailsWindow.SetAllowedToClose(false);
				}
				else
				{
					//Close
					App.DetailsWindow.TryHide();
					App.DetailsWindow.SetAllowedToClose(true);
				}
			}
		}
	}
}
