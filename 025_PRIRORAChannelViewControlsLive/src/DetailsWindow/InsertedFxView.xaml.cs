/*
 * Code-behind for an insert view that sets ManualRouteDisplayVisibility from a
 * ChannelDetailsInsertViewModel's insert-in and insert-out LEDs and its rack type. It subscribes
 * on DataContext change and Loaded and unsubscribes on Unloaded. Each subscribed event recomputes
 * the visibility.
 */
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.Effects.ViewModels;
using PRIRORA.ViewModel.Effects;
using PRIRORA.NetworkTypes;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	public partial class InsertedFxView : UserControl
	{
		public System.Windows.Visibility ManualRouteDisplayVisibility
		{
			get
			{
				return (System.Windows.Visibility)GetValue(ManualRouteDisplayVisibilityProperty);
			}
			set
			{
				SetValue(ManualRouteDisplayVisibilityProperty, value);
			}
		}

		/// <summary>
		/// Defaults to Visible until a view model is attached and the first recompute runs.
		/// </summary>
		public static readonly DependencyProperty ManualRouteDisplayVisibilityProperty =
			DependencyProperty.Register("ManualRouteDisplayVisibility", typeof(Visibility), typeof(InsertedFxView), new PropertyMetadata(Visibility.Visible));
		/// <summary>
		/// Set while subscribed; guards against a second subscription when both DataContextChanged
		/// and Loaded attach.
		/// </summary>
		private ChannelDetailsInsertViewModel _viewModel;

		public InsertedFxView()
		{
			this.InitializeComponent();
			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			DetachViewModel();
			AttachViewModel();
		}

		private void AttachViewModel()
		{
			ChannelDetailsInsertViewModel viewModel = this.DataContext as ChannelDetailsInsertViewModel;
			if (viewModel != null && _viewModel == null)
			{
				viewModel.InsertIn.BoolLedStateChanged += this.InsertInOnBoolLedStateChanged;
				viewModel.InsertOut.BoolLedStateChanged += this.InsertOutOnBoolLedStateChanged;
				viewModel.RackSlotContent.RackTypeChanged += this.ViewModel_OnRackTypeChanged;
				_viewModel = viewModel;
				// Computed right away so the display is correct before any LED or rack type event
				// fires.
				UpdateManualRouteDisplayVisibility();
			}
		}

		private void DetachViewModel()
		{
			if (_viewModel != null)
			{
				_viewModel.InsertIn.BoolLedStateChanged -= this.InsertInOnBoolLedStateChanged;
				_viewModel.InsertOut.BoolLedStateChanged -= this.InsertOutOnBoolLedStateChanged;
				_viewModel.RackSlotContent.RackTypeChanged -= this.ViewModel_OnRackTypeChanged;
				_viewModel = null;
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			AttachViewModel();
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			DetachViewModel();
		}

		private void ViewModel_OnRackTypeChanged(RackEffect rackEffect)
		{
			UpdateManualRouteDisplayVisibility();
		}

		private void InsertInOnBoolLedStateChanged(object sender, System.EventArgs eventArgs)
		{
			UpdateManualRouteDisplayVisibility();
		}

		private void InsertOutOnBoolLedStateChanged(object sender, System.EventArgs eventArgs)
		{
			UpdateManualRouteDisplayVisibility();
		}

		private void UpdateManualRouteDisplayVisibility()
		{
			ChannelDetailsInsertViewModel viewModel = this.DataContext as ChannelDetailsInsertViewModel;
			// Visible only when insert-in or insert-out is on and the rack type is NoType; e.g. in
			// on with NoType gives Visible, and both off gives Collapsed whatever the rack type.
			if (viewModel.InsertIn.BoolLedState || viewModel.InsertOut.BoolLedState)
			{
				this.ManualRouteDisplayVisibility = (viewModel.RackSlotContent.RackEffectType.RackType == EffectsRackType.NoType)
					? Visibility.Visible
					: Visibility.Collapsed;
			}
			else
			{
				this.ManualRouteDisplayVisibility = Visibility.Collapsed;
			}
		}
	}
}
