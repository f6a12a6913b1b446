using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.ChannelCopy;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.SetupMenu.Controls.Live
{
	/// <summary>
	///   Panel that allows input of Bus Feed Copy values and
	///   performing copy.
	///
	///   This panel has its own <see cref="PathListLinkingAndCopyingViewModel" />
	///   because it needs access to the full list of Path names,
	///   which the BusFeedCopyData doesn't have.
	/// </summary>
	public partial class PathBusFeedCopyPanel
	{
		public PathBusFeedCopyPanel()
		{
			InitializeComponent();

			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		public static readonly DependencyProperty BusRoutingSourceRegularityProperty =
			DependencyProperty.RegisterAttached("BusRoutingSourceRegularity", typeof (AssignerRegularity),
												typeof (PathBusFeedCopyPanel),
												new PropertyMetadata (default(AssignerRegularity)));

		private PathListLinkingAndCopyingViewModel ViewModel => DataContext as PathListLinkingAndCopyingViewModel;

		/// <summary>
		/// Only enabled, checked buttons count, so a disabled source is never passed to the copy.
		/// </summary>
		public IEnumerable<AssignerRegularity> SelectedBusFeedSourceRegularities =>
			EnabledBusRoutingSourceRegularityButtons
				.Where(button => button.Checked)
				.Select(button => StringForButton(button));

		private IEnumerable<PriroraButton> EnabledBusRoutingSourceRegularityButtons =>
			buttonToRegularityMap.Keys
				.Where(button => button.IsEnabled)
				.AsEnumerable();

		public static void SetBusRoutingSourceRegularity(DependencyObject element, AssignerRegularity value)
		{
			element.SetValue (BusRoutingSourceRegularityProperty, value);
		}

		public static AssignerRegularity GetBusRoutingSourceRegularity(DependencyObject element)
		{
			return (AssignerRegularity) element.GetValue (BusRoutingSourceRegularityProperty);
		}

		private void SetupButton(PriroraButton button)
		{
			// Loaded can fire more than once for the same button, so the first regularity read for
			// it is kept.
			if (buttonToRegularityMap.ContainsKey (button))
				return;

			// Each source button declares its regularity through the attached
			// BusRoutingSourceRegularity property set in XAML.
			var regularity = GetBusRoutingSourceRegularity (button);
			buttonToRegularityMap[button] = regularity;
		}

		private void UpdateEnableInButton(PriroraButton button)
		{
			if (ViewModel == null)
				return;

			if (!buttonToRegularityMap.TryGetValue (button, out var regularity))
				return;

			button.IsEnabled = ViewModel.RegularityCanBusRouteToCopySource (regularity);
			
			// A source that cannot be routed is also unchecked, so it never stays selected while
			// disabled.
			if (!button.IsEnabled)
				button.Checked = false;
		}

		private void UpdateAvailabilityFromConnectionLevel()
		{
			foreach (var button in buttonToRegularityMap.Keys)
			{
				UpdateEnableInButton (button);
			}
		}

		/// <summary>
		///   OnDataContextChanged we find ViewModel.
		///   If the ViewModel is a PathListLinkingAndCopyingViewModel, we subscribe to its
		///   <see cref="PathListLinkingAndCopyingViewModel.BusFeedCopySourceRegularitiesChanged" /> event.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			// Unsubscribing first is required: the guard in SubscribeOnDataContextChanged skips
			// any new view model while the old one is still held.
			UnsubscribeFromViewModelChanges();
			SubscribeOnDataContextChanged();
		}

		private void SubscribeOnDataContextChanged()
		{
			// Subscribes only when no view model is held yet, so Loaded firing after a DataContext
			// change never attaches the handler twice. The immediate call syncs button
			// availability with the new view model.
			if (DataContext is PathListLinkingAndCopyingViewModel viewModel && this.viewModel == null)
			{
				viewModel.BusFeedCopySourceRegularitiesChanged += ViewModel_BusFeedCopySourceRegularitiesChanged;
				this.viewModel = viewModel;
				ViewModel_BusFeedCopySourceRegularitiesChanged (this, EventArgs.Empty);
			}
		}

		private void UnsubscribeFromViewModelChanges()
		{
			if (viewModel != null)
			{
				viewModel.BusFeedCopySourceRegularitiesChanged -= ViewModel_BusFeedCopySourceRegularitiesChanged;
				viewModel = null;
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			SubscribeOnDataContextChanged();
		}

		/// <summary>
		/// Detaches from the view model so an unloaded panel is not kept alive or updated by its
		/// events; OnLoaded re-subscribes.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			UnsubscribeFromViewModelChanges();
		}

		/// <summary>
		///   When the <see cref="PathListLinkingAndCopyingViewModel.BusFeedCopySourceRegularitiesChanged" /> event is raised,
		///   update the availability (<see cref="PriroraButton.IsEnabled" />) property of each
		///   <see cref="PriroraButton" /> for each <see cref="AssignerRegularity" />
		/// </summary>
		private void ViewModel_BusFeedCopySourceRegularitiesChanged(object sender, EventArgs eventArgs)
		{
			// The availability refresh runs only when this panel or its immediate PathCopyPanel
			// parent is visible; while hidden, buttons keep their last enabled state until a later
			// change or their own Loaded handler updates them.
			var parentPanel = this.FindVisualParent<PathCopyPanel>(1);
			if (IsVisible || (parentPanel != null && parentPanel.IsVisible))
			{
				UpdateAvailabilityFromConnectionLevel();
			}
		}

		private void BusFeedSourceButton_Loaded(object sender, RoutedEventArgs e)
		{
			var button = sender as PriroraButton;
			SetupButton(button);
			UpdateEnableInButton(button);
		}

		private void BusFeedSourceButton_Click(object sender, RoutedEventArgs e)
		{
			(sender as PriroraButton).Checked = !(sender as PriroraButton).Checked;
		}

		private void ToggleButton_Click(object sender, RoutedEventArgs e)
		{
			// Inverts only enabled buttons; disabled ones are already unchecked and stay so.
			foreach (var button in EnabledBusRoutingSourceRegularityButtons)
				button.Checked = !button.Checked;
		}

		private void SetAllButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (var button in EnabledBusRoutingSourceRegularityButtons.Where(source => !source.Checked))
			{
				button.Checked = true;
			}
		}

		private void ApplyButton_Click(object sender, RoutedEventArgs e)
		{
			// The list is materialised before the copy so the selection is read once at the moment
			// of the hold release.
			if (DataContext is PathListLinkingAndCopyingViewModel viewModel)
				viewModel.BusFeedCopy.PerformBusFeedCopy (SelectedBusFeedSourceRegularities.ToList());
		}

		/// <summary>
		///   Find the AssignerRegularity to which each PriroraButton is mapped.
		/// </summary>
		private AssignerRegularity StringForButton(PriroraButton button)
		{
			// Throws if the button was never passed to SetupButton; callers only pass keys of the
			// map.
			return buttonToRegularityMap[button];
		}

		/// <summary>
		///   Maps each source button to the regularity it represents.
		/// </summary>
		private readonly Dictionary<PriroraButton, AssignerRegularity> buttonToRegularityMap =
			new Dictionary<PriroraButton, AssignerRegularity>();

		/// <summary>
		///   The view model whose changes are currently subscribed to.
		/// </summary>
		private PathListLinkingAndCopyingViewModel viewModel;
	}
}
