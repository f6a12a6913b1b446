/*
 * Code-behind for a channel details view that keeps effect buttons, the routing menu, the preset
 * button and a slave-selection context menu in step with a ChannelDetailsViewModel.
 * AttachViewModel subscribes to both inserts' selection and rack slot events, to the selected
 * effect slot's rack events and to the preset close event. DetachViewModel removes those same
 * subscriptions. DataContext changes and Loaded/Unloaded drive the attach and detach. Most
 * handlers end in UpdateEffectButtonsVisible, which derives EffectButtonsVisible from the current
 * insert state. The ViewSource button opens a menu whose item choice is passed to the effects
 * source view.
 */
using ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.Effects.Controls.Live.MainScreen;
using PRIRORA.Effects.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.TempestUtils;
using PRIRORA.WpfCustomControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	public partial class ChannelDetailsInsertView : UserControl
	{
		/// <summary>
		/// The view model whose events are currently subscribed, or null when detached;
		/// AttachViewModel skips subscribing while it is set, so the two attach paths never add
		/// handlers twice.
		/// </summary>
		private ChannelDetailsViewModel _viewModel;

		public static readonly DependencyProperty EffectButtonsVisibleProperty =
			DependencyProperty.Register("EffectButtonsVisible", typeof(bool), typeof(ChannelDetailsInsertView));

		public bool EffectButtonsVisible
		{
			get
			{
				return (bool)GetValue(EffectButtonsVisibleProperty);
			}
			set
			{
				SetValue(EffectButtonsVisibleProperty, value);
			}
		}

		public ChannelDetailsInsertView()
		{
			this.InitializeComponent();

			// Unloaded removes the view model subscriptions and Loaded adds them again, so
			// handlers run only while the control is in the tree.
			this.DataContextChanged += this.OnDataContextChanged;
			Loaded += this.OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			// Detaching first moves the handlers off the old view model; without it,
			// AttachViewModel would see _viewModel set and never subscribe to the new one.
			DetachViewModel();
			AttachViewModel();
		}

		private void AttachViewModel()
		{
			ChannelDetailsViewModel viewModel = DataContext as ChannelDetailsViewModel;
			// A DataContext that is null or of another type trips the assert and leaves the
			// control detached.
			PriroraAssert.Assert(viewModel != null, "Invalid DataContext for ChannelDetailsInsertView");

			if (viewModel != null && _viewModel == null)
			{
				FxDisplayViewModel effectsVm = viewModel.EffectsVm.SelectedFxSlot.FxDisplayViewModel;
				effectsVm.RackSlavesAndLabelsChanged += UpdateSelectedSlavedInsert;
				effectsVm.RackTypeChanged += UpdateVisibility;
				viewModel.InsertA.Selected.BoolLedStateChanged += this.InsertAssignmentChanged;
				viewModel.InsertB.Selected.BoolLedStateChanged += this.InsertAssignmentChanged;
				viewModel.InsertA.FxRackSlotId.EffectsRackSlotIdChanged += this.CurrentPathChanged;
				viewModel.InsertB.FxRackSlotId.EffectsRackSlotIdChanged += this.CurrentPathChanged;
				viewModel.EffectPresets.CloseButtonClicked += this.OnEffectPresetsOnCloseButtonClicked;
				_viewModel = viewModel;
			}
		}

		private void OnEffectPresetsOnCloseButtonClicked(object o, System.EventArgs evArgs)
		{
			HidePresetBrowser();
		}

		private void DetachViewModel()
		{
			if (_viewModel != null)
			{
				FxDisplayViewModel effectsVm = _viewModel.EffectsVm.SelectedFxSlot.FxDisplayViewModel;
				effectsVm.RackSlavesAndLabelsChanged -= UpdateSelectedSlavedInsert;
				effectsVm.RackTypeChanged -= UpdateVisibility;
				_viewModel.InsertA.Selected.BoolLedStateChanged -= this.InsertAssignmentChanged;
				_viewModel.InsertB.Selected.BoolLedStateChanged -= this.InsertAssignmentChanged;
				_viewModel.InsertA.FxRackSlotId.EffectsRackSlotIdChanged -= this.CurrentPathChanged;
				_viewModel.InsertB.FxRackSlotId.EffectsRackSlotIdChanged -= this.CurrentPathChanged;
				_viewModel.EffectPresets.CloseButtonClicked -= this.OnEffectPresetsOnCloseButtonClicked;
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

		private void RoutingMenu_VisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			(this.DataContext as ChannelDetailsViewModel)?.SetRouteMenuVisibility(RoutingMenu.IsVisible);
		}

		private void UpdateVisibility(RackEffect rackEffect)
		{
			UpdateEffectButtonsVisible();
		}

		private void UpdateSelectedSlavedInsert(System.Collections.Generic.List<System.Tuple<int, string>> racksSlavedAndLabels)
		{
			// The button is enabled only when there is more than one slaved rack entry, e.g. a
			// list of 2 enables it and a list of 1 disables it.
			ViewSourceButton.IsEnabled = racksSlavedAndLabels.Count > 1;
			UpdateEffectButtonsVisible();
		}

		private void CurrentPathChanged(object sender, System.EventArgs e)
		{
			UpdateEffectButtonsVisible();
		}

		private void InsertAssignmentChanged(object sender, System.EventArgs e)
		{
			ChannelDetailsViewModel viewModel = this.DataContext as ChannelDetailsViewModel;
			if (viewModel != null)
			{
				// Any change in either insert's selection collapses the routing menu and reports
				// it hidden to the view model before the buttons are recomputed.
				RoutingMenu.Visibility = Visibility.Collapsed;
				viewModel.SetRouteMenuVisibility(false);
			}
			UpdateEffectButtonsVisible();
		}

		internal void UpdateEffectButtonsVisible()
		{
			ChannelDetailsViewModel viewModel = this.DataContext as ChannelDetailsViewModel;
			if (viewModel != null)
			{
				// True when at least one insert is selected and its rack slot holds a rack type
				// other than RACK_TYPE_NONE; e.g. A selected with RACK_TYPE_NONE and B unselected
				// with an effect gives false. Without a matching view model the previous value is
				// kept.
				this.EffectButtonsVisible = (viewModel.InsertA.Selected.BoolLedState &&
											 viewModel.InsertA.RackSlotContent.RackEffectType.RackType !=
											 EffectsRackType.RACK_TYPE_NONE) ||
											(viewModel.InsertB.Selected.BoolLedState &&
											 viewModel.InsertB.RackSlotContent.RackEffectType.RackType !=
											 EffectsRackType.RACK_TYPE_NONE);
			}
		}

		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateEffectButtonsVisible();

			// Hiding the control also unchecks the preset button, so it reopens unchecked.
			if (!IsVisible)
			{
				HidePresetBrowser();
			}
		}

		private void PresetButtonClicked(object sender, RoutedEventArgs e)
		{
			PriroraButton button = sender as PriroraButton;
			if (button != null)
			{
				if (!button.Checked)
				{
					button.Checked = true;
				}
				else
				{
					button.Checked = false;
				}
			}
		}

		private void HidePresetBrowser()
		{
			// Shared by the presets close event and by the control becoming hidden.
			PresetButton.Checked = false;
		}

		private void ViewSourceButton_OnClick(object sender, RoutedEventArgs e)
		{
			ViewSourceButton.Checked = !ViewSourceButton.Checked;
		}

		private void ViewSourceButton_OnCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (DataContext is ChannelDetailsViewModel)
			{
				if (ViewSourceButton.Checked)
				{
					// Placement is set on each open so the menu appears to the left of the button.
					ViewSourceButton.ContextMenu.PlacementTarget = ViewSourceButton;
					ViewSourceButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
					ViewSourceButton.ContextMenu.IsOpen = true;
				}
				else
				{
					ViewSourceButton.ContextMenu.IsOpen = false;
				}
			}
		}

		private void ViewSourceContextMenu_OnClosed(object sender, RoutedEventArgs e)
		{
			// Unchecks the button when the menu closes by any route, keeping the toggle in step
			// with the menu.
			ViewSourceButton.Checked = false;
		}

		private void ViewSourceMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			UpdateSlavedInsertSelection(sender);
		}

		private void ViewSourceMenuItem_OnTouchUp(object sender, TouchEventArgs e)
		{
			// Touch is acted on only when ProcessUtil.ShouldHandleTouchEvents is true; otherwise
			// the item responds through its click handler.
			if (ProcessUtil.ShouldHandleTouchEvents)
			{
				UpdateSlavedInsertSelection(sender);
			}
		}

		private void UpdateSlavedInsertSelection(object source)
		{
			ChannelDetailsViewModel viewModel = this.DataContext as ChannelDetailsViewModel;
			if (viewModel == null)
			{
				return;
			}
			MenuItem menuItem = source as MenuItem;
			if (menuItem == null)
			{
				return;
			}
			// Each menu item carries a SlaveAndLabel as its DataContext; its SlaveNum is sent to
			// the source view, and the menu is then closed.
			EffectsViewSourceViewModel.SlaveAndLabel selectedItem = (EffectsViewSourceViewModel.SlaveAndLabel)menuItem.DataContext;
			viewModel.EffectsVm.Effects.SourceView.SetSlaveRegular(selectedItem.SlaveNum);
			ViewSourceButton.ContextMenu.IsOpen = false;
		}
	}
}
