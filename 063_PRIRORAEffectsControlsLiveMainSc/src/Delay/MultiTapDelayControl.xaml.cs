/*
 * Builds one tap-select button per delay tap whenever the control receives a
 * MultiTapDelayMainViewVm as its data context. The handler caches the view model and its tap
 * count, and SetUpTabs then rebuilds the panel from those cached values. With fewer than two taps,
 * the selector grid is hidden instead.
 */
using System.Windows;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.WpfCustomControls;
using PRIRORA.ViewModel.Effects.Delay.MultiTapDelay;
using System.Windows.Controls;
using System.ComponentModel;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
	/// <summary>
	/// Interaction logic for MultiTapDelayControl.xaml
	/// </summary>
	public partial class MultiTapDelayControl
	{	
		private MultiTapDelayMainViewVm _vm;
		private int _numTaps;
		public MultiTapDelayControl()
		{
			DataContextChanged += OnDataContextChanged;
			InitializeComponent();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			if (DesignerProperties.GetIsInDesignMode(this))
				return;
			var viewModel = DataContext;
			if (viewModel == null)
				return;
			_vm = viewModel as MultiTapDelayMainViewVm;
			if (_vm == null)
				return;
			// The tap count is read only when the DataContext changes, so a later change to
			// NumTaps does not rebuild the buttons.
			_numTaps = _vm.NumTaps;
			SetUpTabs();
		}
		

		private void SetUpTabs()
		{
			// Clearing first stops buttons from piling up when the data context changes more than
			// once.
			TapPanel.Children.Clear();
			if (_numTaps > 1)
			{
				TapSelectGrid.Visibility = Visibility.Visible;
				for (var i = 0; i < _numTaps; i++)
				{
					// TapSelect and TapSelectMultiSwitch need at least NumTaps entries each. The
					// buttons are labelled T1, T2 and so on, so index 0 gives T1.
					var tb = new MultiLedSwitchHoldButtonView
					{
						Content = ("T" + (i + 1)),
						HoldButtonStyle = (Style) FindResource("FX.HeaderHoldForMenuButtonStyle"),
						DataContext = _vm.TapSelect[i],
						MultiSwitchViewModel = _vm.TapSelectMultiSwitch[i],
					};

					tb.SetValue(MultiSwitchContextMenuService.ContextMenuStyleProperty, FindResource(MultiSwitchContextMenuService.ContextMenuStyleKey));
					TapPanel.Children.Add(tb);
				}
			}
			else TapSelectGrid.Visibility = Visibility.Collapsed;
		}

	}
}
