/*
 * Drives the VCA paging buttons of a details control from a ChannelDetailsViewModel. On
 * data-context change, load and unload it moves its handlers for three view-model signals: the
 * available-pages mask, the current page and the max path count. _vcasModel records which view
 * model holds the handlers, so they are attached once and detached from that same instance. Each
 * button's Tag holds a page number as text, which the handlers parse to enable, check, show or
 * send that page.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaction logic for MGVCADetailsControl.xaml
	/// </summary>
	public partial class MGVCADetailsControl : UserControl
	{
		/// <summary>
		/// Number of VCAs per page, used to turn a button's page Tag into a bit index of the pages
		/// mask.
		/// </summary>
		private const int VcaPageSize = 36;

		private int _vcaCurrentPage;
		private MgsVcasViewModel _mgsVcas;
		private ChannelDetailsViewModel _vcasModel;

		public MGVCADetailsControl()
		{
			InitializeComponent();

			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			UnsubscribeFromSlateEvents();

			// _mgsVcas is replaced only for a ChannelDetailsViewModel; any other context leaves
			// the previous panel in place.
			if (DataContext is ChannelDetailsViewModel vm)
			{
				_mgsVcas = vm.MuteGroupsAndVcaPanel;
			}
			
			SubscribeToSlateEvents();
		}

		private void SubscribeToSlateEvents()
		{
			// Returning while already subscribed keeps Loaded, which follows DataContextChanged,
			// from attaching the handlers a second time.
			if (!(DataContext is ChannelDetailsViewModel vm) || _vcasModel != null)
			{
				return;
			}

			vm.MuteGroupsAndVcaPanel.Vcas.VcaPagesInput.PropertyChanged += VcaPagesInput_OutputValueChanged;
			vm.MuteGroupsAndVcaPanel.Vcas.VcaPaging.PropertyChanged += VcaPaging_OutputValueChanged;
			
			vm.MuteGroupsAndVcaPanel.Vcas.VcaMaxPaths.IntValueChanged += VcaMaxPathsChanged;

			_vcasModel = vm;
		}

		private void UnsubscribeFromSlateEvents()
		{
			if (_vcasModel == null)
			{
				return;
			}
			

			_vcasModel.MuteGroupsAndVcaPanel.Vcas.VcaPagesInput.PropertyChanged -= VcaPagesInput_OutputValueChanged;
			_vcasModel.MuteGroupsAndVcaPanel.Vcas.VcaPaging.PropertyChanged -= VcaPaging_OutputValueChanged;
			_vcasModel.MuteGroupsAndVcaPanel.Vcas.VcaMaxPaths.IntValueChanged -= VcaMaxPathsChanged;
			

			_vcasModel = null;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			SubscribeToSlateEvents();
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			UnsubscribeFromSlateEvents();
		}

		private void VcaMaxPathsChanged(object sender, System.EventArgs eventArgs)
		{
			// Only hide next button on max vcas identified
			int thisPage = int.Parse(VcaNextPage.Tag.ToString());
			// The next button stays visible while the max path count is at least its page number.
			VcaNextPage.Visibility = _mgsVcas.Vcas.VcaMaxPaths.IntValue >= thisPage ? Visibility.Visible : Visibility.Hidden;
		}

		private void VcaPageButton_Click(object sender, RoutedEventArgs e)
		{
			int targetPage = int.Parse(((PriroraButton) sender).Tag.ToString());
			_mgsVcas.Vcas.VcaPaging.Send(targetPage);
		}

		private void VcaPagesInput_OutputValueChanged(object sender, PropertyChangedEventArgs e)
		{
			object value = _mgsVcas.Vcas.VcaPagesInput.OutputValue;
			if (value != null)
			{
				UpdateButton(VcaNextPage, VcaPageSize, (int) value);
				UpdateButton(VcaPreviousPage, VcaPageSize, (int) value);
			}
		}

		private void VcaPaging_OutputValueChanged(object sender, PropertyChangedEventArgs e)
		{
			object value = _mgsVcas.Vcas.VcaPaging.OutputValue;
			if (value != null)
			{
				// The current page is stored so SelectButton can compare it with each button's
				// page number.
				_vcaCurrentPage = (int) value;

				SelectButton(VcaNextPage);
				SelectButton(VcaPreviousPage);
			}
		}

		private void UpdateButton(PriroraButton button, int pageSize, int pagesMask)
		{
			// For example, Tag "37" gives (37 - 1) / 36 = 1, so the button is enabled only when
			// bit 1 (value 2) is set; Tag "1" checks bit 0.
			int pageIndex = (int.Parse(button.Tag.ToString()) - 1) / pageSize;
			button.IsEnabled = (pagesMask & (1 << pageIndex)) != 0;
		}

		private void SelectButton(PriroraButton button)
		{
			int buttonPage = int.Parse(button.Tag.ToString());
			button.Checked = _vcaCurrentPage == buttonPage;
		}
	}
}
