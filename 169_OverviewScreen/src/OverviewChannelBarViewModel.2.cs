/*
 * Backs one channel bar on the overview screen. It holds 22 child view models for that bar's LEDs,
 * switches, meters, fader, label and colour. The constructor registers each child with
 * AddChildren. LoadInScope then binds each child to a named control, in a scope set to this bar's
 * number. The view's Loaded and Unloaded commands add and remove a handler that copies the main
 * window's link mode into PathLinkMode. A double touch-up toggles meter expansion by pressing the
 * OverviewMeterExpanded switch.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace OverviewScreen
{
    public class OverviewChannelBarViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Fixed at construction; LoadInScope uses it as the per-channel-bar index, so each control
        /// binds to this bar's instance.
        /// </summary>
        private readonly int channelBarNo;
        /// <summary>
        /// Only stored and exposed through BankNumber; nothing in this class uses it to choose
        /// controls.
        /// </summary>
        private readonly int bankNo;
        /// <summary>
        /// Written only by LinkMode_ValueChanged, from the main window's link mode, while the bar
        /// is subscribed.
        /// </summary>
        private PathLinkMode pathLinkMode;
        /// <summary>
        /// Shared by every instance and passed to the double-touch detector.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("OverviewChannelBarViewModel");
        /// <summary>
        /// Created once in the constructor; its action presses the meter-expanded switch.
        /// </summary>
        private readonly DeriveIfDoubleTouchUpFromTouchUp deriveIfDoubleTouchUp;

        private readonly LedAssignerControlViewModel overviewBarVisibility;
        private readonly MeterViewModel overviewSignalMeter;
        private readonly LedAssignerControlViewModel overviewPhantomLed;
        private readonly LedAssignerControlViewModel overviewPhaseLed;
        private readonly LedAssignerControlViewModel overviewPhantomLedTB;
        private readonly LedAssignerControlViewModel overviewPhaseLedTB;
        private readonly MeterViewModel overviewGateMeter;
        private readonly LedSwitchAssignerControlViewModel overviewInsert1;
        private readonly LedSwitchAssignerControlViewModel overviewInsert2;
        private readonly LedSwitchAssignerControlViewModel overviewSolo;
        private readonly LedSwitchAssignerControlViewModel overviewMute;
        private readonly RealAssignerControlViewModel overviewFader;
        private readonly MeterViewModel overviewCompressorMeter;
        private readonly LabelDisplayViewModel overviewChannelShortName;
        private readonly LedAssignerControlViewModel overviewGateMeterIn;
        private readonly LedAssignerControlViewModel overviewDualLeds;
        private readonly LedSwitchAssignerControlViewModel overviewMeterExpanded;
        private readonly LedSwitchAssignerControlViewModel overviewBarSelect;
        private readonly LedAssignerControlViewModel dspDeallocated;
        private readonly LedSwitchAssignerControlViewModel globalStripControlsSelectSwitch;
        private readonly LedSwitchAssignerControlViewModel overviewBarRecallProtect;
        private readonly LedAssignerControlViewModel overviewChannelColor;
        private readonly ICommand loadedCommand;
        private readonly ICommand unloadedCommand;

        /// <summary>
        /// Each field is assigned inside the AddChildren argument list, so one step both stores a
        /// child and registers it. The signal meter is limited to 6 bars, while the other meters
        /// keep their default.
        /// </summary>
        public OverviewChannelBarViewModel(int channelBarNumber, int bankNumber)
        {
            channelBarNo = channelBarNumber;
            bankNo = bankNumber;
            AddChildren(
                overviewBarVisibility = new LedAssignerControlViewModel(),
                overviewSignalMeter = new MeterViewModel{MaxDisplayBars = 6},
                overviewPhantomLed = new LedAssignerControlViewModel(),
                overviewPhaseLed = new LedAssignerControlViewModel(),
                overviewPhantomLedTB = new LedAssignerControlViewModel(),
                overviewPhaseLedTB = new LedAssignerControlViewModel(),
                overviewGateMeter = new MeterViewModel(),
                overviewInsert1 = new LedSwitchAssignerControlViewModel(),
                overviewInsert2 = new LedSwitchAssignerControlViewModel(),
                overviewSolo = new LedSwitchAssignerControlViewModel(),
                overviewMute = new LedSwitchAssignerControlViewModel(),
                overviewFader = new RealAssignerControlViewModel(),
                overviewCompressorMeter = new MeterViewModel(),
                overviewChannelShortName = new LabelDisplayViewModel(),
                overviewGateMeterIn = new LedAssignerControlViewModel(),
                overviewDualLeds = new LedAssignerControlViewModel(),
                overviewMeterExpanded = new LedSwitchAssignerControlViewModel(),
                overviewBarSelect = new LedSwitchAssignerControlViewModel(),
                dspDeallocated = new LedAssignerControlViewModel(),
                globalStripControlsSelectSwitch = new LedSwitchAssignerControlViewModel(),
                overviewBarRecallProtect = new LedSwitchAssignerControlViewModel(),
                overviewChannelColor = new LedAssignerControlViewModel());

            // These commands are meant for the view's Loaded and Unloaded events, so the link-mode
            // handler is attached only while the bar is on screen.
            loadedCommand = new SimpleCommand { ExecuteDelegate = OnLoaded };
            unloadedCommand = new SimpleCommand { ExecuteDelegate = OnUnloaded };

            // The detector calls ToggleMeterExpanded when it treats two touch-ups as a double
            // touch.
            deriveIfDoubleTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(Trace) { ActionToPerformOnDoubleTouchUp = ToggleMeterExpanded };
        }

        #region ViewModel

        public int ChannelBarNumber
        {
            get { return channelBarNo; }
        }

        public int BankNumber
        {
            get { return bankNo; }
        }

        /// <summary>
        /// The setter only stores the value; it does not push anything to the assigner controls.
        /// </summary>
        public PathLinkMode PathLinkMode
        {
            get { return pathLinkMode; }
            set
            {
                pathLinkMode = value;
            }
        }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get { return deriveIfDoubleTouchUp; }
        }

        public LedAssignerControlViewModel OverviewBarVisibility
        {
            get { return overviewBarVisibility; }
        }

        public MeterViewModel OverviewSignalMeter
        {
            get { return overviewSignalMeter; }
        }

        public LedAssignerControlViewModel OverviewPhantomLed
        {
            get { return overviewPhantomLed; }
        }

        public LedAssignerControlViewModel OverviewPhaseLed
        {
            get { return overviewPhaseLed; }
        }

        public LedAssignerControlViewModel OverviewPhantomLedTB
        {
            get { return overviewPhantomLedTB; }
        }

        public LedAssignerControlViewModel OverviewPhaseLedTB
        {
            get { return overviewPhaseLedTB; }
        }

        public MeterViewModel OverviewGateMeter
        {
            get { return overviewGateMeter; }
        }

        public LedSwitchAssignerControlViewModel OverviewInsert1
        {
            get { return overviewInsert1; }
        }

        public LedSwitchAssignerControlViewModel OverviewInsert2
        {
            get { return overviewInsert2; }
        }

        public LedSwitchAssignerControlViewModel OverviewSolo
        {
            get { return overviewSolo; }
        }

        public LedSwitchAssignerControlViewModel OverviewMute
        {
            get { return overviewMute; }
        }

        public RealAssignerControlViewModel OverviewFader
        {
            get { return overviewFader; }
        }

        public MeterViewModel OverviewCompressorMeter
        {
            get { return overviewCompressorMeter; }
        }

        public LabelDisplayViewModel OverviewChannelShortName
        {
            get { return overviewChannelShortName; }
        }

        public LedAssignerControlViewModel OverviewGateMeterIn
        {
            get { return overviewGateMeterIn; }
        }

        public LedAssignerControlViewModel OverviewDualLeds
        {
            get { return overviewDualLeds; }
        }

        public LedSwitchAssignerControlViewModel OverviewMeterExpanded
        {
            get { return overviewMeterExpanded; }
        }

        public LedSwitchAssignerControlViewModel OverviewBarSelect
        {
            get { return overviewBarSelect; }
        }

        public LedAssignerControlViewModel DSPDeallocated
        {
            get { return dspDeallocated; }
        }

        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch
        {
            get { return globalStripControlsSelectSwitch; }
        }

        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect
        {
            get { return overviewBarRecallProtect; }
        }

        public LedAssignerControlViewModel OverviewChannelColor
        {
            get { return overviewChannelColor; }
        }

        #endregion

        #region Commands

        public ICommand LoadedCommand
        {
            get { return loadedCommand; }
        }

        public ICommand UnloadedCommand
        {
            get { return unloadedCommand; }
        }

        #endregion

        /// <summary>
        /// The extended scope is disposed when the using block ends, so each control must be built
        /// inside it. Setting Regularity to PerChannelBar with Regular set to ChannelBarNumber
        /// means bar 3, for example, binds each name below to bar 3's control.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var channelBarScope = assignerScope.Extend(""))
            {
                channelBarScope.Regularity = PRIRORA.NetworkTypes.AssignerRegularity.PerChannelBar;
                channelBarScope.Regular = ChannelBarNumber;

                // Each key is a distinct child instance, so no key repeats.
                // GlobalStripControlsSelectSwitch binds to the dotted name
                // "GlobalStripControls.SelectSwitch"; every other entry uses its own property
                // name.
                channelBarScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { OverviewBarVisibility, "OverviewBarVisibility" },
                    { OverviewSignalMeter, "OverviewSignalMeter" },
                    { OverviewPhantomLed, "OverviewPhantomLed" },
                    { OverviewPhaseLed, "OverviewPhaseLed" },
                    { OverviewPhantomLedTB, "OverviewPhantomLedTB" },
                    { OverviewPhaseLedTB, "OverviewPhaseLedTB" },
                    { OverviewGateMeter, "OverviewGateMeter" },
                    { OverviewInsert1, "OverviewInsert1" },
                    { OverviewInsert2, "OverviewInsert2" },
                    { OverviewSolo, "OverviewSolo" },
                    { OverviewMute, "OverviewMute" },
                    { OverviewFader, "OverviewFader" },
                    { OverviewCompressorMeter, "OverviewCompressorMeter" },
                    { OverviewChannelShortName, "OverviewChannelShortName" },
                    { OverviewGateMeterIn, "OverviewGateMeterIn" },
                    { OverviewDualLeds, "OverviewDualLeds" },
                    { OverviewMeterExpanded, "OverviewMeterExpanded" },
                    { OverviewBarSelect, "OverviewBarSelect" },
                    { DSPDeallocated, "DSPDeallocated" },
                    { GlobalStripControlsSelectSwitch, "GlobalStripControls.SelectSwitch" },
                    { OverviewBarRecallProtect, "OverviewBarRecallProtect" },
                    { OverviewChannelColor, "OverviewChannelColor" }
                });
            }
        }

        /// <summary>
        /// Returns without subscribing if there is no main window or its data context is not a
        /// DriveLoaderConditionSet; PathLinkMode then keeps its last value. Each call adds the
        /// handler once more, so calls must pair with UnsubscribeFromLinkMode.
        /// </summary>
        public void SubscribeToLinkMode()
        {
            if (!(Application.Current.MainWindow?.DataContext is DriveLoaderConditionSet overviewScreenControls)) return;
            //register for event
            overviewScreenControls.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
        }

        /// <summary>
        /// Uses the same check as SubscribeToLinkMode. If the main window's data context has
        /// changed since subscribing, the handler is removed from the new object, not the old one.
        /// </summary>
        public void UnsubscribeFromLinkMode()
        {
            if (!(Application.Current.MainWindow?.DataContext is DriveLoaderConditionSet overviewScreenControls)) return;
            //deregister event
            overviewScreenControls.OverviewScreenControlsLinkMode.ValueChanged -= LinkMode_ValueChanged;
        }

        /// <summary>
        /// The new mode is read again from the main window's data context rather than from the
        /// sender, and nothing changes if that context is no longer a DriveLoaderConditionSet.
        /// </summary>
        private void LinkMode_ValueChanged(object sender, System.EventArgs e)
        {
            if (!(Application.Current.MainWindow?.DataContext is DriveLoaderConditionSet overviewScreenControls)) return;
            PathLinkMode = overviewScreenControls.OverviewScreenControlsLinkMode.Value;
        }

        /// <summary>
        /// Runs when the view raises Loaded, through LoadedCommand.
        /// </summary>
        private void OnLoaded(object parameter)
        {
            SubscribeToLinkMode();
        }

        /// <summary>
        /// Runs when the view raises Unloaded, through UnloadedCommand. This removes the handler
        /// added on load, so an unloaded bar stops tracking link mode.
        /// </summary>
        private void OnUnloaded(object parameter)
        {
            UnsubscribeFromLinkMode();
        }

        /// <summary>
        /// The toggle is a simulated press on the meter-expanded switch, so the resulting state
        /// comes from that switch's own handling rather than from a local flag.
        /// </summary>
        private void ToggleMeterExpanded()
        {
            this.OverviewMeterExpanded.SendPress();
        }
    }
}
