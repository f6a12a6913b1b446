/*
 * Code-behind for one channel strip: it mirrors the strip view model's selection LED, bar
 * visibility and switch-combiner state onto the channel bar mask, and turns clicks and taps on its
 * areas into selection, switch presses or a request for a details page. The view model in
 * DataContext is cached in _currentStrip, and its three change events are subscribed through
 * BindToViewModel and dropped through UnbindFromViewModel, driven by DataContextChanged, Loaded
 * and Unloaded. Every mask update is queued with BeginInvoke on the bar wrapper's LocalDispatcher.
 * Input handlers share previousClick for double-click timing, and two bubbling routed events,
 * StripSelected and ChannelDetailsDisplayNeeded, carry results to parent elements.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.ChannelView.Controls.Common;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;
using static PRIRORA.GUIUtils.LedColourToFillBrushConverter;
using StripViewModel = ChannelView.ViewModels.Live.ChannelStrips.StripViewModel;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
	public partial class Strip : ISelectionStrip
	{
		/// <summary>
		/// Stopwatch timestamp of the last tap handled by MaybeSelectAndDisplayDetailsPage; it
		/// starts at zero.
		/// </summary>
		private long previousClick;
		private bool _isSelected;
		/// <summary>
		/// _currentStrip follows the latest non-null DataContext, while _bindedViewModel is the
		/// view model whose events are currently subscribed, or null when none are, so
		/// subscriptions are removed from the right object after the DataContext changes.
		/// </summary>
		private StripViewModel _currentStrip;
		private StripViewModel _bindedViewModel;

		public Strip()
		{
			// Loaded and Unloaded pair with BindToViewModel and UnbindFromViewModel, so a strip
			// taken out of the visual tree stops receiving view-model events and picks them up
			// again when it is added back.
			this.DataContextChanged += this.OnDataContextChanged;
			this.Loaded += OnLoaded;
			this.Unloaded += OnUnloaded;
			this.InitializeComponent();
		}

		/// <summary>
		/// Bubbling, so a parent container can handle StripSelected for any strip inside it.
		/// </summary>
		public static readonly RoutedEvent StripSelectedEvent =
			EventManager.RegisterRoutedEvent("StripSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
				typeof(Strip));

		public static readonly RoutedEvent ChannelDetailsDisplayNeededEvent =
			EventManager.RegisterRoutedEvent("ChannelDetailsDisplayNeeded", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(Strip));

		/// <summary>
		/// Set from outside; SelectStrip calls it for linked strips, so it must be assigned before
		/// such a strip is tapped.
		/// </summary>
		ISelectionManager ISelectionStrip.SelectionManager { get; set; }
		LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => 
			this._currentStrip.SwitchCombiner.SelectSwitch;
		bool ISelectionStrip.HasTouches => this.AreAnyTouchesOver;

		public event RoutedEventHandler StripSelected
		{
			add { AddHandler(StripSelectedEvent, value); }
			remove { RemoveHandler(StripSelectedEvent, value); }
		}

		public void RaiseStripSelectedEvent()
		{
			this.RaiseEvent(new RoutedEventArgs(StripSelectedEvent) { Source = this });
		}

		public event RoutedEventHandler ChannelDetailsDisplayNeeded
		{
			add { AddHandler(ChannelDetailsDisplayNeededEvent, value); }
			remove { RemoveHandler(ChannelDetailsDisplayNeededEvent, value); }
		}

		public void RaiseDetailsDisplayNeededEvent(object source = null)
		{
			// Defaults the source to the strip itself; the tap handlers pass the touched element
			// instead, and the double-tap handler passes the original source.
			source = source ?? this;
			this.RaiseEvent(new RoutedEventArgs(ChannelDetailsDisplayNeededEvent, source));
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			object newDataContext = this.DataContext;
			// A null DataContext returns here, so _currentStrip and the bound view model stay as
			// they were.
			if (newDataContext == null)
			{
				return;
			}

			this._currentStrip = newDataContext as StripViewModel;
			PriroraAssert.Assert(this._currentStrip != null, "Invalid DataContext for Strip");

			// Read now so the queued action only needs the brush reference; a Background that is
			// not a SolidColorBrush gives null here.
			SolidColorBrush stripBackground = this.Background as SolidColorBrush;
			this.channelBarWrapper.LocalDispatcher.BeginInvoke(new Action(() =>
				this.channelBarWrapper.Mask.SetBackgroundBrush(stripBackground)));

			// Unbinding first matters because BindToViewModel does nothing while _bindedViewModel
			// is set; without it the strip would keep listening to the old view model and never to
			// the new one.
			this.UnbindFromViewModel();
			this.BindToViewModel();
		}

		private void BindToViewModel()
		{
			StripViewModel localViewModel = this.DataContext as StripViewModel;
			// The check on _bindedViewModel stops a second subscription when Loaded follows a
			// DataContext change that already bound, which would otherwise run each handler twice
			// per event.
			if (localViewModel != null && this._bindedViewModel == null)
			{
				localViewModel.ChannelBarVisibility.IsVisibleChanged += this.ChannelBarVisibilityOnBoolStateChanged;
				localViewModel.SelectedBarButton
					.BoolLedStateChanged += this.StripSelectionButton_LedStateChanged;
				localViewModel.SwitchCombiner.StateOrColourChanged += this.SwitchCombinerOnStateOrColourChanged;
				this._bindedViewModel = localViewModel;
			}
		}

		private void UnbindFromViewModel()
		{
			if (this._bindedViewModel != null)
			{
				this._bindedViewModel.ChannelBarVisibility.IsVisibleChanged -=
					this.ChannelBarVisibilityOnBoolStateChanged;
				this._bindedViewModel.SelectedBarButton
					.BoolLedStateChanged -= this.StripSelectionButton_LedStateChanged;
				this._bindedViewModel.SwitchCombiner.StateOrColourChanged -=
					this.SwitchCombinerOnStateOrColourChanged;
				this._bindedViewModel = null;
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			this.BindToViewModel();
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			this.UnbindFromViewModel();
		}

		/// <summary>
		/// Check SwitchCombiner Color + State, create a frozen solid color brush from the colour
		/// and pass both to the bar mask outline
		/// </summary>
		private void SwitchCombinerOnStateOrColourChanged(object sender, EventArgs eventArgs)
		{
			bool stripLitState = this._currentStrip.SwitchCombiner.State;
			// Frozen so the brush can be read from whichever thread runs the wrapper's dispatcher;
			// state and colour are read now, not when the queued action runs.
			SolidColorBrush color = ConvertToSolidBrush(this._currentStrip.SwitchCombiner.Colour).GetAsFrozen() as SolidColorBrush;
			this.channelBarWrapper.LocalDispatcher.BeginInvoke(new Action(() =>
				this.channelBarWrapper.Mask.SetMaskOutlineState(stripLitState, color)));
		}

		private void MaybeUpdateMask()
		{
			// Example: LED on with the bar visible gives BLACK, LED off with the bar visible gives
			// GRAY, and a hidden bar gives OFF whatever the LED shows.
			ChannelBarMask.State selectionState = ChannelBarMask.State.OFF;

			if (this._currentStrip.SelectedBarButton.BoolLedState)
			{
				selectionState = ChannelBarMask.State.BLACK;
			}
			else
			{
				selectionState = ChannelBarMask.State.GRAY;
			}

			if (!this._currentStrip.ChannelBarVisibility.IsVisible)
			{
				selectionState = ChannelBarMask.State.OFF;
			}

			this.channelBarWrapper.LocalDispatcher.BeginInvoke(new Action(() =>
				this.channelBarWrapper.Mask.SetBarMaskState(selectionState)));
		}

		/// <summary>
		/// Only a change to true raises StripSelected; writing the same value again, or
		/// deselecting, raises nothing.
		/// </summary>
		public bool Selected
		{
			get { return this._isSelected; }
			private set
			{
				if (this._isSelected != value)
				{
					this._isSelected = value;
					if (this._isSelected)
					{
						RaiseStripSelectedEvent();
					}
				}
			}
		}

		private static long DoubleClickTime
		{
			get
			{
				// Converts the system double-click time from milliseconds into Stopwatch ticks;
				// for example a Frequency of 10,000,000 and 500 ms give 5,000,000 ticks, and
				// multiplying before dividing keeps the precision.
				var ftPerSecond = Stopwatch.Frequency;
				var doubleClickTimeMilliseconds = User32.GetDoubleClickTime();

				return (ftPerSecond * doubleClickTimeMilliseconds) / 1000L;
			}
		}

		private bool WasDoubleClicked
		{
			get
			{
				long ticks = Stopwatch.GetTimestamp();
				// Measured in Stopwatch ticks from the last tap stored by
				// MaybeSelectAndDisplayDetailsPage.
				long difference = ticks - this.previousClick;

				return difference < DoubleClickTime;
			}
		}

		private void SelectStrip()
		{
			// Unlinked strips select themselves through the switch combiner; any other link mode
			// hands selection to the SelectionManager with this strip as argument.
			if (this._currentStrip.SwitchCombiner.LinkMode.Value == PathLinkMode.Disabled)
			{
				this._currentStrip.SwitchCombiner.PerformSelect();
			}
			else
			{
				((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
			}
		}

		/// <summary>
		/// Selects the strip and requests the details page on a double click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="isPerformingSelection"></param>
		/// <param name="isOpeningDetailedPage"></param>
		private void MaybeSelectAndDisplayDetailsPage(object sender, bool isPerformingSelection = false,
			bool isOpeningDetailedPage = false)
		{
			// A hidden bar or missing view model skips both the details request and selection, but
			// the timestamp below is still updated.
			if (this._currentStrip != null && this._currentStrip.ChannelBarVisibility.IsVisible)
			{
				// Only the Ralvodor and lower context areas can open details; the VCA list passes
				// false for both flags.
				if (this.WasDoubleClicked && (isPerformingSelection || isOpeningDetailedPage))
				{
					this.RaiseDetailsDisplayNeededEvent(sender);
				}

				// Non-SOLO strips are selected here; SOLO strips are already selected by the
				// ControlsPanel preview handlers, so a further tap on an already selected strip
				// presses the Ralvodor switch instead.
				if (this._currentStrip != null &&
				    this._currentStrip.SwitchCombiner.LinkMode.Value != PathLinkMode.Disabled)
				{
					SelectStrip();
				}
				else if (this.Selected && isPerformingSelection)
				{
					PressRalvodorSwitch();
				}
			}

			// Stored after the checks so the next tap measures from this one; taps on different
			// areas of the strip share this field, so they can form a double tap together.
			this.previousClick = Stopwatch.GetTimestamp();
		}

		/// <summary>
		/// Logic as per old UI Selection Logic - Checks SelectionMode (SOLO Mode Auto triggers while toggling between select)
		/// with event registration for Touch, MouseDown, GotFocus and CHILD elements of Strip
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleStripMouseOrTouch(object sender, RoutedEventArgs e)
		{
			// Only unlinked strips are selected here, on press, touch or focus; linked strips are
			// selected by the button-up and touch-down handlers through
			// MaybeSelectAndDisplayDetailsPage.
			if (this._currentStrip.ChannelBarVisibility.IsVisible)
			{
				if (this._currentStrip.SwitchCombiner.LinkMode.Value == PathLinkMode.Disabled)
				{
					this.SelectStrip();
				}
			}
			else
			{
				// Marking the event handled on a hidden bar stops it bubbling further and skips
				// later handlers that do not ask for handled events.
				e.Handled = true;
			}
		}

		private bool CheckForStylePad(MouseButtonEventArgs routedEventArgs)
		{
			// Mouse events that WPF promotes from stylus or touch input carry a StylusDevice; the
			// mouse-up handlers return on them so the separate TouchDown handler does not act on
			// the same tap twice.
			return routedEventArgs.StylusDevice != null;
		}


		private void VcaList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.CheckForStylePad(e))
			{
				return;
			}

			// With both flags false this area can only select a linked strip.
			this.MaybeSelectAndDisplayDetailsPage(sender, false, false);
		}

		private void VcaList_TouchDown(object sender, TouchEventArgs e)
		{
			this.MaybeSelectAndDisplayDetailsPage(sender, false, false);
		}

		private void Ralvodor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.CheckForStylePad(e))
			{
				return;
			}

			// isPerformingSelection true allows details on a double tap and, on an already
			// selected unlinked strip, a switch press.
			this.MaybeSelectAndDisplayDetailsPage(sender, true, false);
		}

		private void Ralvodor_TouchDown(object sender, TouchEventArgs e)
		{
			this.MaybeSelectAndDisplayDetailsPage(sender, true, false);
		}

		private void LowerContextDisplay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.CheckForStylePad(e))
			{
				return;
			}

			// isOpeningDetailedPage true allows details on a double tap but never presses the
			// switch.
			this.MaybeSelectAndDisplayDetailsPage(sender, false, true);
		}

		private void LowerContextDisplay_TouchDown(object sender, TouchEventArgs e)
		{
			this.MaybeSelectAndDisplayDetailsPage(sender, false, true);
		}

		private void ControlsPanel_TouchDown(object sender, TouchEventArgs e)
		{
			// Touch selection here runs only when the process-wide touch flag allows it;
			// mouse-down and focus go through without that check.
			if (ProcessUtil.ShouldHandleTouchEvents)
			{
				//prevent selection of multiple strips on touch panel
				this.HandleStripMouseOrTouch(sender, e);
			}
		}

		private void ControlsPanel_GotFocus(object sender, RoutedEventArgs e)
		{
			this.HandleStripMouseOrTouch(sender, e);
		}

		private void ControlsPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.HandleStripMouseOrTouch(sender, e);
		}

		private void StripSelectionButton_LedStateChanged(object sender, EventArgs e)
		{
			// Runs for every LED change, so the mask turns BLACK or GRAY even when Selected keeps
			// its value.
			this.MaybeUpdateMask();

			// keep the strip's selection in-sync with the LedState
			this.Selected = this._currentStrip.SelectedBarButton.BoolLedState;
		}

		private void ChannelBarVisibilityOnBoolStateChanged(object sender, EventArgs eventArgs)
		{
			this.MaybeUpdateMask();
		}

		private void PressRalvodorSwitch()
		{
			// Does nothing when no view model has been set.
			this._currentStrip?.RalvodorButton.SendPress();
		}

		private void ContextSectionButton_OnDoubleTap(object sender, RoutedEventArgs e)
		{
			// Path recall protection blocks the details request; the original source is passed so
			// listeners get the innermost tapped element.
			if (this._currentStrip != null && !this._currentStrip.PathRecallProtectOn.BoolValue)
			{
				this.RaiseDetailsDisplayNeededEvent(e.OriginalSource);
			}
		}
	}
}
