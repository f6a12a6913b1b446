using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
	/// <summary>
	///     Interaction logic for StageBoxFocusSetupView.xaml
	/// </summary>
	public partial class StageBoxFocusSetupView : UserControl
	{
		public static readonly DependencyProperty CanModifyDeviceProperty =
			DependencyProperty.Register("CanModifyDevice", typeof(bool), typeof(StageBoxFocusSetupView), new PropertyMetadata(true));

		public StageBoxFocusSetupView()
		{
			this.InitializeComponent();
		}

		public bool CanModifyDevice
		{
			get { return (bool)GetValue(CanModifyDeviceProperty); }
			set { SetValue(CanModifyDeviceProperty, value); }
		}

		/// <summary>
		/// Toggles the menu rather than only opening it, so a second hold-release closes it; it
		/// opens to the left of the button. A sender that is not a Button is ignored.
		/// </summary>
		private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
		{
			var b = sender as Button;
			if (b?.ContextMenu != null)
			{
				b.ContextMenu.Placement = PlacementMode.Left;
				b.ContextMenu.PlacementTarget = b;
				b.ContextMenu.IsOpen = !b.ContextMenu.IsOpen;
			}
		}

		/// <summary>
		///     Handle a touch guesture on one of the SampleRate menu items. We must handle the touch gesture
		///     explicitly because the SampleRate menu pops up on a touch screen but then closes *before* we
		///     receive the touch event from the menu item. If you only handle the Click event, the item will
		///     not be picked. But if we close the SampleRate menu before the picked item is processed,
		///     that item's Click event won't be invoked. Therefore, we must handle both the Touch gesture
		///     event and ensure we aren't handling both the Touch gesture and then a Click on every mouse
		///     double-click.
		/// </summary>
		/// <param name="sender">the MenuItem</param>
		/// <param name="e">ignored</param>
		private void SampleRateMenuItem_OnTouchUp(object sender, InputEventArgs e)
		{
			if (sender is MenuItem m)
			{
				// The menu is closed first, even when touch handling is off, so a touch never
				// leaves it hanging open.
				var cm = GuiNavigation.FindParent<ContextMenu>(m);
				if (cm != null) cm.IsOpen = false;

				// When touch events are not to be handled, the Click handler alone picks the rate,
				// so a touch does not request it twice.
				if (!ProcessUtil.ShouldHandleTouchEvents) return;

				RequestSampleRate(m);
			}
		}

		private void SampleRateMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			RequestSampleRate(sender as MenuItem);
		}

		/// <summary>
		/// Only a menu item bound to a SampleRate, inside a view whose DataContext is a
		/// DanteDeviceViewModel, sends a request; anything else is ignored.
		/// </summary>
		private void RequestSampleRate(MenuItem d)
		{
			if (d != null)
			{
				SampleRate r;
				if (d.DataContext is SampleRate)
				{
					r = (SampleRate)d.DataContext;
					if (this.DataContext is DanteDeviceViewModel dev) dev.SampleRate.RequestSetInServer(r);
				}
			}
		}
	}
}
