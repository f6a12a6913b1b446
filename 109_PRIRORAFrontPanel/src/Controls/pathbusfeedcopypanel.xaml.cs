/*
 * Runs a panel of PriroraButtons that each carry an attached AssignerRegularity and that select
 * which regularities feed a bus feed copy. When a button loads, it is recorded in a
 * button-to-regularity map and enabled according to the view model's
 * RegularityCanBusRouteToCopySource. On a data context change, the panel moves its
 * BusFeedCopySourceRegularitiesChanged subscription to the new view model and refreshes every
 * recorded button. Apply sends the regularities of the enabled, checked buttons to
 * PerformBusFeedCopy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.ChannelCopy;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for PathBusFeedCopyPanel.xaml
    /// </summary>
    public partial class PathBusFeedCopyPanel : UserControl
    {
        public PathBusFeedCopyPanel()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        #region Dependency Properties

        /// <summary>
        /// Attached so that each source button carries its own regularity; a button that never sets
        /// it is recorded with the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty BusRoutingSourceRegularityProperty = DependencyProperty.RegisterAttached(
            "BusRoutingSourceRegularity", typeof(AssignerRegularity), typeof(PathBusFeedCopyPanel), new PropertyMetadata((AssignerRegularity)0));

        #endregion

        #region Parameter Update API (ComboBox)

        private PathListLinkingAndCopyingViewModel ViewModel => DataContext as PathListLinkingAndCopyingViewModel;

		/// <summary>
		/// Lazy query evaluated again on each enumeration: it takes the currently enabled buttons,
		/// keeps the checked ones and maps each to its stored regularity, so a checked but disabled
		/// button is never selected.
		/// </summary>
		public IEnumerable<AssignerRegularity> SelectedBusFeedSourceRegularities => EnabledBusRoutingSourceRegularityButtons
			.Where(button => button.Checked).Select(button => m_busRoutingSourceRegularityByButton[button]);

		private IEnumerable<PriroraButton> EnabledBusRoutingSourceRegularityButtons => m_busRoutingSourceRegularityByButton.Keys
			.Where(button => button.IsEnabled).AsEnumerable();

		#endregion

		#region State

		/// <summary>
		/// Filled only as buttons load and keyed by button instance; no entry is ever removed.
		/// </summary>
		private readonly Dictionary<PriroraButton, AssignerRegularity> m_busRoutingSourceRegularityByButton = new Dictionary<PriroraButton, AssignerRegularity>();

		#endregion

		#region Property Accessors

		public static void SetBusRoutingSourceRegularity(DependencyObject element, AssignerRegularity value)
		{
			element.SetValue(BusRoutingSourceRegularityProperty, value);
		}

		public static AssignerRegularity GetBusRoutingSourceRegularity(DependencyObject element)
		{
			return (AssignerRegularity)element.GetValue(BusRoutingSourceRegularityProperty);
		}

		#endregion

		#region Threading Methods && Helper Methods

		private void StoreBusFeedSourceButton(PriroraButton priroraButton)
		{
			// Loaded can fire more than once for the same button; the first recorded regularity is
			// kept and later changes to the attached value are ignored.
			if (m_busRoutingSourceRegularityByButton.ContainsKey(priroraButton))
				return;

			var regularity = GetBusRoutingSourceRegularity(priroraButton);
			m_busRoutingSourceRegularityByButton[priroraButton] = regularity;
		}

		private void RefreshBusRoutingSourceButtonEnabledState(PriroraButton busFeedSourceButton)
		{
			// Returns early when no view model is attached yet or the button is not stored;
			// OnDataContextChanged later refreshes all stored buttons.
			if (ViewModel == null || !m_busRoutingSourceRegularityByButton.TryGetValue(busFeedSourceButton, out var regularity))
				return;

			busFeedSourceButton.IsEnabled = ViewModel.RegularityCanBusRouteToCopySource(regularity);

			// If disabling a button, uncheck it (otherwise button is checked "silently" until re-enabled)
			if (busFeedSourceButton.IsEnabled == false)
				busFeedSourceButton.Checked = false;
		}

		private void RefreshBusRoutingSourceButtonEnabledStates()
		{
			foreach (PriroraButton regularityButton in m_busRoutingSourceRegularityByButton.Keys)
				RefreshBusRoutingSourceButtonEnabledState(regularityButton);
		}

		#endregion

		#region Event Handlers

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			if (args.OldValue is PathListLinkingAndCopyingViewModel oldViewModel)
				oldViewModel.BusFeedCopySourceRegularitiesChanged -= ViewModel_BusFeedCopySourceRegularitiesChanged;

			if (ViewModel is PathListLinkingAndCopyingViewModel viewModel)
			{
				// Removing before adding keeps the handler from being subscribed twice.
				viewModel.BusFeedCopySourceRegularitiesChanged -= ViewModel_BusFeedCopySourceRegularitiesChanged;
				viewModel.BusFeedCopySourceRegularitiesChanged += ViewModel_BusFeedCopySourceRegularitiesChanged;
				// Immediate refresh, so buttons that loaded before this view model arrived get
				// their enabled state without waiting for the event.
				ViewModel_BusFeedCopySourceRegularitiesChanged(this, EventArgs.Empty);
			}
		}

		private void ViewModel_BusFeedCopySourceRegularitiesChanged(object sender, EventArgs eventArgs)
		{
			RefreshBusRoutingSourceButtonEnabledStates();
		}

		private void BusFeedSourceButton_Loaded(object sender, RoutedEventArgs e)
		{
			var priroraButton = sender as PriroraButton;

			// Storing must come first, because the refresh skips any button that is not in the
			// map.
			StoreBusFeedSourceButton(priroraButton);
			RefreshBusRoutingSourceButtonEnabledState(priroraButton);
		}

		private void BusFeedSourceButton_Click(object sender, RoutedEventArgs e)
		{
			(sender as PriroraButton).Checked = !(sender as PriroraButton).Checked;
		}

		/// <summary>
		/// Inverts only the enabled buttons; for example, enabled A checked and B unchecked become
		/// A unchecked and B checked, while disabled buttons stay unchecked.
		/// </summary>
		private void ToggleButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (PriroraButton button in EnabledBusRoutingSourceRegularityButtons)
				button.Checked = !button.Checked;
		}

		private void SetAllButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (PriroraButton button in EnabledBusRoutingSourceRegularityButtons.Where(button => button.Checked == false))
				button.Checked = true;
		}

		/// <summary>
		/// ToList snapshots the selection at click time; nothing happens when the data context is
		/// not a PathListLinkingAndCopyingViewModel.
		/// </summary>
		private void ApplyButton_Click(object sender, RoutedEventArgs e)
		{
			(DataContext as PathListLinkingAndCopyingViewModel)?.BusFeedCopy.PerformBusFeedCopy(SelectedBusFeedSourceRegularities.ToList());
		}

		#endregion
	}
}
