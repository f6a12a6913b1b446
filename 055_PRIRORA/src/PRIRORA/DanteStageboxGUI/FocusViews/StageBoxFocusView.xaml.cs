using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using PRIRORA.DanteStageboxGUI.FocusViews.FocusInputChannel;
using PRIRORA.DanteStageboxGUI.FocusViews.FocusOutputChannel;
using PRIRORA.DanteStageboxGUI.NetworkViews;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.VirtualKeyboard;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.Utils;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
	/// <summary>
	///     Interaction logic for StageBoxFocusView.xaml
	/// </summary>
	public partial class StageBoxFocusView : FocusedContextControl
	{
		/// <summary>
		///     Raised when an input tab is selected. For touch screen access to show page buttons.
		/// </summary>
		public static readonly RoutedEvent InputTabSelectedEvent
			= EventManager.RegisterRoutedEvent("InputTabSelected",
			                                   RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StageBoxFocusView));

		public static readonly DependencyPropertyKey ChannelSwitchesEnabledPropertyKey =
			DependencyProperty.RegisterReadOnly("ChannelSwitchesEnabled", typeof(bool), typeof(StageBoxFocusView), new PropertyMetadata(false));

		/// <summary>
		///     True while the requested channel lies within the currently shown stagebox.
		/// </summary>
		private bool channelNavigationSuppressionFlag;

		private int currentChannelId;

		/// <summary>
		/// 	Much of the time we're navigating around a device. Sometimes we're navigating between
		/// 	devices in a stagebox. This means that selecting the next item in a wrong direction may
		/// 	be moving us to another stagebox - so sometimes, we want to automatically jump
		/// 	for you to the left-most item in the next stagebox.
		/// </summary>
		private bool selectLeftMostChannel;

		private bool selectRightMostChannel;

		private DanteDeviceViewModel currentStageboxVm;

		private int indexDelta;

		public StageBoxFocusView()
		{
			this.InitializeComponent();
			NewChannelIndex = 0;

			// Subscribes to a shared keyboard window that outlives this view, and no matching
			// unsubscribe is shown here.
			KeyboardWindow.Instance.IsVisibleChanged += DisableInteractivity;
		}

		public event RoutedEventHandler InputTabSelected
		{
			add => this.AddHandler(InputTabSelectedEvent, value);
			remove => this.RemoveHandler(InputTabSelectedEvent, value);
		}

		private void DisableInteractivity(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Locks all input in this view while the on-screen keyboard is visible and restores it
			// once the keyboard hides.
			this.IsEnabled = !KeyboardWindow.Instance.IsVisible;
		}

		public bool ChannelSwitchesEnabled
		{
			get => (bool)GetValue(ChannelSwitchesEnabledPropertyKey.DependencyProperty);
			private set => SetValue(ChannelSwitchesEnabledPropertyKey, value);
		}

		/// <summary>
		/// Handles the left and right step buttons and clicks inside a channel view. The target
		/// index is the clicked channel's number minus one, so channel 1 becomes index 0.
		/// </summary>
		private void FocusView_OnClick(object sender, RoutedEventArgs e)
		{
			var src = e.OriginalSource as PriroraButton;
			if (src == null) return;
			IndexDelta = GetIndexDelta(src);
			// With neither the inputs tab nor the outputs tab showing, only a step button can move
			// the selection.
			if (InputFocusView == null && OutputFocusView == null && IndexDelta == 0) return;
			NewChannelIndex = GetDeviceToggle(src);
			ProcessArrowKeys();
		}

		/// <summary>
		/// Only channel view models that match the selected tab become the focused context; the
		/// manager tab takes either kind. Any other selection clears it.
		/// </summary>
		private void SelectorFocusView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			IList addedItems = e.AddedItems;
			if (addedItems.Count == 0) return;

			object focussedObject = addedItems[0];

			if (focussedObject is IChannelVm || focussedObject is IChannelPairVm)
			{
				bool isInputVm = focussedObject is IInputChannelVm || focussedObject is IInputChannelPairVm;
				bool isOutputVm = focussedObject is IOutputChannelVm || focussedObject is IOutputChannelPairVm;

				if (isInputVm && InputsTab.IsSelected ||
				    isOutputVm && OutputsTab.IsSelected ||
				    ManagerTab.IsSelected)
				{
					FocusedDataContext = focussedObject;
				}
			}
			else
			{
				FocusedDataContext = null;
			}
		}

		/// <summary>
		/// Runs after layout, once the stagebox just switched to has filled its channel list. Each
		/// flag is cleared after one pass, even if the list was still empty.
		/// </summary>
		private void StageBoxFocusView_OnLayoutUpdated(object sender, EventArgs e)
		{
			if (SelectRightMostChannel)
			{
				ListBox coreDevices = GetDevicesList();
				if (coreDevices != null && coreDevices.HasItems)
				{
					UpdateStateVector(coreDevices.Items.Count - 1);
					// Selects and stores the last item, so the next right step goes past the end
					// and moves on to the next stagebox.
					NewChannelIndex = coreDevices.Items.Count - 1;
				}

				SelectRightMostChannel = false;
			}

			if (SelectLeftMostChannel)
			{
				ListBox coreDevices = GetDevicesList();
				if (coreDevices != null && coreDevices.HasItems)
				{
					UpdateStateVector(0);
					NewChannelIndex = 0;
				}

				SelectLeftMostChannel = false;
			}
		}

		/// <summary>
		///     Handle keyboard arrow behaviour. Called from the FocusView.XAML file.
		/// </summary>
		/// <param name="keyCode"></param>
		/// <param name="tC"></param>
		public void CursorNavigation(Key keyCode, TabControl tC)
		{
			// Depending on the direction we travel we need to change the marker position
			IndexDelta = 0;
			if (keyCode == Key.Left) IndexDelta = -1;
			if (keyCode == Key.Right) IndexDelta = 1;

			ProcessArrowKeys();
		}

		/// <summary>
		///     The setting of the channels is specific to one part of the display - so we shouldn't
		///     consider anything outside of what has already been defined as the "selected" part of the
		///     window. Dante, for example, has a lot of tabs.
		/// </summary>
		private void ProcessArrowKeys()
		{
			ListBox currentList = GetDevicesList();
			if (currentList == null) return;

			if (IndexDelta != 0)
			{
				// A delta of zero keeps the index already set from the clicked channel.
				NewChannelIndex = currentList.SelectedIndex + IndexDelta;
			}

			MoveToNextStageBox(NewChannelIndex);
			if (channelNavigationSuppressionFlag) UpdateStateVector(NewChannelIndex);
		}

		/// <summary>
		///     Don't reset the index to 0 !
		///     The logic here is that we've reached the end of one stagebox - and we're moving to another one.
		///     The SELECTED item is what we want to jump into focus.
		/// </summary>
		/// <param name="newChannelIndex"></param>
		private void MoveToNextStageBox(int newChannelIndex)
		{
			channelNavigationSuppressionFlag = true;

			ListBox currentList = GetDevicesList();
			// The stagebox list is found in the overview's grid; without it the flag stays true
			// and the index is used in place.
			if ((StageBoxesOverView.QuoteActivity() is StageBoxesOverView pWindow) &&
			    (pWindow.Content is Grid pGrid) &&
			    (GuiNavigation.FindChild<PriroraListBox>(pGrid, "") is PriroraListBox lB))
			{
				if (newChannelIndex < 0)
				{
					channelNavigationSuppressionFlag = false;
					int previousDevice = lB.SelectedIndex - 1;
					// At the first stagebox previousDevice is -1, so the selection stays at index
					// 0.
					lB.SelectedIndex = previousDevice < 0 ? 0 : previousDevice;
					lB.SelectedItem = lB.Items.GetItemAt(lB.SelectedIndex);
					lB.ScrollIntoView(lB.SelectedItem);

					if (previousDevice < 0)
					{
						// There is no stagebox further left - stay on the left side.
						SelectLeftMostChannel = true;
					}
					else
					{
						// We moved left - so we'll want to be on the right side when we land.
						SelectRightMostChannel = true;
					}
				}

				if (newChannelIndex >= currentList.Items.Count)
				{
					channelNavigationSuppressionFlag = false;
					int nextDevice = lB.SelectedIndex + 1;
					lB.SelectedIndex = nextDevice >= lB.Items.Count ? lB.Items.Count - 1 : nextDevice;
					lB.SelectedItem = lB.Items.GetItemAt(lB.SelectedIndex);
					lB.ScrollIntoView(lB.SelectedItem);

					if (nextDevice >= lB.Items.Count)
					{
						// There is no stagebox further right - stay on the right side.
						SelectRightMostChannel = true;
					}
					else
					{
						// We moved right - so we'll want to be on the left side when we land.
						SelectLeftMostChannel = true;
					}
				}
			}
		}

		private int GetIndexDelta(PriroraButton src)
		{
			int delta = 0;
			if (src.Name.Equals("LeftViewFocusInputs") ||
			    src.Name.Equals("LeftViewFocusOutputs") ||
			    src.Name.Equals("LeftViewFocusRensavia"))
				// Send one channel left
				delta = -1;
			if (src.Name.Equals("RightViewFocusInputs") ||
			    src.Name.Equals("RightViewFocusOutputs") ||
			    src.Name.Equals("RightViewFocusRensavia"))
				// Send one channel right
				delta = 1;
			return delta;
		}

		/// <summary>
		/// Returns 0 when the button sits in no channel view or the view has no channel view model.
		/// </summary>
		private int GetDeviceToggle(PriroraButton src)
		{
			int toggleDeviceTo = 0;
			FocusInputChannelView inChannelView = GuiNavigation.FindParent<FocusInputChannelView>(src);
			FocusOutputChannelView outChannelView = GuiNavigation.FindParent<FocusOutputChannelView>(src);

			if (inChannelView != null)
			{
				if (inChannelView.DataContext is IInputChannelVm inSelect)
				{
					toggleDeviceTo = inSelect.ChannelNumber - 1;
				}
			}
			else if (outChannelView != null)
			{
				if (outChannelView.DataContext is IOutputChannelVm outSelect)
				{
					toggleDeviceTo = outSelect.ChannelNumber - 1;
				}
			}

			return toggleDeviceTo;
		}

		private ListBox GetDevicesList()
		{
			return CurrentScrollingFocusView?.GetListBox;
		}

		/// <summary>
		/// Requires a non-null list and an index between 0 and Count - 1; GetItemAt throws outside
		/// that range. Landing on a channel switches off its lit clip flags.
		/// </summary>
		private void UpdateStateVector(int newChannelIndex)
		{
			ListBox currentList = GetDevicesList();
			if (currentList.HasItems)
			{
				currentList.SelectedItem = currentList.Items.GetItemAt(newChannelIndex);
				currentList.ScrollIntoView(currentList.SelectedItem);

				SetHopefullyInFocusControlsOffState(currentList.SelectedItem);
			}
		}

		/// <summary>
		/// 	Switches off every lit clip flag of the given item.
		/// </summary>
		/// <param name="o"></param>
		private static void SetHopefullyInFocusControlsOffState(object o)
		{
			LedSwitchAssignerControlViewModel[] controlViewModels = GetControlViewModels(o);
			for (int index = 0; index < controlViewModels.Length; index++)
			{
				LedSwitchAssignerControlViewModel ledSwitchAssignerControlViewModel = controlViewModels[index];

				if (ledSwitchAssignerControlViewModel != null && ledSwitchAssignerControlViewModel.BoolLedState) ledSwitchAssignerControlViewModel.SendOff();
			}
		}

		/// <summary>
		/// Collects the clip flags of an item that has a signal level and/or compensation flags;
		/// entries may be null and are skipped by the caller.
		/// </summary>
		private static LedSwitchAssignerControlViewModel[] GetControlViewModels(object o)
		{
			List<LedSwitchAssignerControlViewModel> enabledControls = new List<LedSwitchAssignerControlViewModel>();

			if (o is IHasSignalLevel i)
			{
				enabledControls.Add(i.SignalLevelClipFlag);
			}

			if (o is IHasCompensationSignalClipFlags i2)
			{
				enabledControls.Add(i2.CompensatedSignalClipFlag);
				enabledControls.Add(i2.UncompensatedSignalClipFlag);
			}


			return enabledControls.ToArray();
		}

		#region Properties

		/// <summary>
		///     Input or Output - this is the inner Listbox of the respective ScrollViewer
		/// </summary>
		private IHasScrollingContent CurrentScrollingFocusView =>
			((object)InputFocusView ?? OutputFocusView ?? (object)RensaviaFocusView) as IHasScrollingContent;

		private StageBoxFocusInputsView InputFocusView =>
			FocusViewTabControlName.SelectedContent is FrameworkElement content
				? GuiNavigation.FindChild<StageBoxFocusInputsView>(content, null)
				: null;

		private StageBoxFocusOutputsView OutputFocusView =>
			FocusViewTabControlName.SelectedContent is FrameworkElement content
				? GuiNavigation.FindChild<StageBoxFocusOutputsView>(content, null)
				: null;

		private StageBoxFocusRensaviaView RensaviaFocusView =>
			FocusViewTabControlName.SelectedContent is FrameworkElement content
				? GuiNavigation.FindChild<StageBoxFocusRensaviaView>(content, null)
				: null;

		private bool ChannelNavigationSuppressionFlag
		{
			get => channelNavigationSuppressionFlag;
			set => channelNavigationSuppressionFlag = value;
		}

		private int NewChannelIndex
		{
			get => currentChannelId;
			set => currentChannelId = value;
		}

		private int IndexDelta
		{
			get => indexDelta;
			set => indexDelta = value;
		}

		private bool SelectLeftMostChannel
		{
			get => selectLeftMostChannel;
			set => selectLeftMostChannel = value;
		}

		private bool SelectRightMostChannel
		{
			get => selectRightMostChannel;
			set => selectRightMostChannel = value;
		}

		#endregion

		/// <summary>
		/// Unhooks the previous stagebox's switch handler before hooking the new one, so old
		/// devices do not keep updating this view. A DataContext that is not a DanteDeviceViewModel
		/// leaves the property false.
		/// </summary>
		private void UpdateChannelInfo()
		{
			if (currentStageboxVm != null)
			{
				SubscribeToChannelSwitches();
			}

			currentStageboxVm = DataContext as DanteDeviceViewModel;
			var chSwEnabled = (currentStageboxVm as IHasChannelSwitches)?.ChannelSwitchesEnabled;
			ChannelSwitchesEnabled = chSwEnabled?.BoolLedState ?? false;
			if (chSwEnabled != null) chSwEnabled.BoolStateChanged += ChannelSwitches_OnStateChanged;
		}

		/// <summary>
		/// Despite its name, this unsubscribes from the old stagebox and resets the state.
		/// </summary>
		private void SubscribeToChannelSwitches()
		{
			var chSwEnabled = (currentStageboxVm as IHasChannelSwitches)?.ChannelSwitchesEnabled;
			ChannelSwitchesEnabled = false;
			if (chSwEnabled != null) chSwEnabled.BoolStateChanged -= ChannelSwitches_OnStateChanged;
			currentStageboxVm = null;
		}

		private void ChannelSwitches_OnStateChanged(object sender, EventArgs eventArgs)
		{
			ChannelSwitchesEnabled = (sender as LedAssignerControlViewModel)?.BoolLedState ?? false;
		}

		private void StageBoxFocusView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateChannelInfo();
		}

		private void TabItem_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			/* Only some of the tabs can be available at a time.
			 * If the selected tab gets hidden we would end up showing a blank tab,
			 * so this moves the user back to the setup tab.
			 */
			var t = sender as TabItem;
			if (t != null && t.IsSelected && !t.IsVisible)
			{
				SetupTab.IsSelected = true;

				//Refresh the UI
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
				if (layer != null) layer.Update();
			}
		}

		private void FocusViewTabControlName_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The event carries whether the inputs tab is now selected, so listeners can show or
			// hide page buttons.
			RaiseEvent(new BoolRoutedEventArgs(InputTabSelectedEvent, InputsTab.IsSelected));
		}
	}
}
