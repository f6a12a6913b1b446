/*
 * Holds the child view models for one channel bar of the overview screen and binds each of them to
 * a named assigner control. The constructor creates the twenty-two children and registers them
 * with the container. LoadInScope then binds them by name inside a scope marked regular with this
 * bar's number. The Loaded and Unloaded commands attach and detach a handler on the main window's
 * link-mode value, which copies each new value into PathLinkMode. A double touch-up, detected by
 * the helper built in the constructor, sends a press to the meter-expanded switch.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace OverviewScreen
{
    public class XmlFileSiteActivityQueue : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Shared by every bar instance and passed to the double-touch-up helper built in the
        /// constructor.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("OverviewChannelBarViewModel");

        /// <summary>
        /// Used as the regular index in LoadInScope, so each bar builds its controls against its
        /// own number.
        /// </summary>
        private readonly int channelBarNumber;
        /// <summary>
        /// Only exposed through BankNumber; nothing else in this class reads it.
        /// </summary>
        private readonly int bankNumber;

        /// <summary>
        /// Written only by the link-mode change handler, so it keeps its default until the first
        /// change after Loaded.
        /// </summary>
        private PathLinkMode pathLinkMode;
        private readonly DeriveIfDoubleTouchUpFromTouchUp deriveIfDoubleTouchUpFromTouchUp;

        /// <summary>
        /// Each child field below is assigned once in the constructor's AddChildren call and keyed
        /// by name in LoadInScope. Adding a control means adding it in both places as well as
        /// exposing a property.
        /// </summary>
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

        public XmlFileSiteActivityQueue(int channelBarNumber, int bankNumber)
        {
            this.channelBarNumber = channelBarNumber;
            this.bankNumber = bankNumber;

            // Each assignment expression stores the new instance in its field and also passes that
            // same instance to AddChildren. Only the signal meter overrides MaxDisplayBars; the
            // other meters keep their defaults.
            AddChildren(overviewBarVisibility = new LedAssignerControlViewModel(),
                overviewSignalMeter = new MeterViewModel
                {
                    MaxDisplayBars = 6
                },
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
                overviewChannelColor = new LedAssignerControlViewModel()
            );

            // Both commands ignore their parameter and only forward to the subscribe and
            // unsubscribe methods.
            loadedCommand = new SimpleCommand {ExecuteDelegate = OnLoaded};
            unloadedCommand = new SimpleCommand {ExecuteDelegate = OnUnloaded};
            // The callback is set in the object initializer, so it is in place before any touch
            // input can reach the helper.
            deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(traceSource)
            {
                ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp
            };
        }

        public int ChannelBarNumber => channelBarNumber;

        public int BankNumber => bankNumber;

        public PathLinkMode PathLinkMode
        {
            get => pathLinkMode;
            set => pathLinkMode = value;
        }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp => deriveIfDoubleTouchUpFromTouchUp;

        public LedAssignerControlViewModel OverviewBarVisibility => overviewBarVisibility;

        public MeterViewModel OverviewSignalMeter => overviewSignalMeter;
        public LedAssignerControlViewModel OverviewPhantomLed => overviewPhantomLed;

        public LedAssignerControlViewModel OverviewPhaseLed => overviewPhaseLed;

        public LedAssignerControlViewModel OverviewPhantomLedTB => overviewPhantomLedTB;

        public LedAssignerControlViewModel OverviewPhaseLedTB => overviewPhaseLedTB;

        public MeterViewModel OverviewGateMeter => overviewGateMeter;

        public LedSwitchAssignerControlViewModel OverviewInsert1 => overviewInsert1;

        public LedSwitchAssignerControlViewModel OverviewInsert2 => overviewInsert2;

        public LedSwitchAssignerControlViewModel OverviewSolo => overviewSolo;

        public LedSwitchAssignerControlViewModel OverviewMute => overviewMute;

        public RealAssignerControlViewModel OverviewFader => overviewFader;

        public MeterViewModel OverviewCompressorMeter => overviewCompressorMeter;

        public LabelDisplayViewModel OverviewChannelShortName => overviewChannelShortName;

        public LedAssignerControlViewModel OverviewGateMeterIn => overviewGateMeterIn;

        public LedAssignerControlViewModel OverviewDualLeds => overviewDualLeds;

        public LedSwitchAssignerControlViewModel OverviewMeterExpanded => overviewMeterExpanded;

        public LedSwitchAssignerControlViewModel OverviewBarSelect => overviewBarSelect;

        public LedAssignerControlViewModel DSPDeallocated => dspDeallocated;

        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch =>
            globalStripControlsSelectSwitch;

        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect => overviewBarRecallProtect;

        public LedAssignerControlViewModel OverviewChannelColor => overviewChannelColor;

        public ICommand LoadedCommand => loadedCommand;

        public ICommand UnloadedCommand => unloadedCommand;

        /// <summary>
        /// Binds every child to its assigner control by name; the children must already exist,
        /// which the constructor guarantees.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The extended scope is disposed when the block ends, after all controls have been
            // built from it.
            using (var newAssignerScope = assignerScope.Extend(""))
            {
                // Marking the scope Regular with the bar number lets the same control names
                // resolve separately for each bar instance.
                newAssignerScope.Regularity = AssignerRegularity.Regular;
                newAssignerScope.Regular = ChannelBarNumber;

                // Keys are the child instances, so each must be distinct or the dictionary
                // initializer throws ArgumentException. The names match the property names, except
                // the select switch, which uses the dotted name
                // "GlobalStripControls.SelectSwitch".
                newAssignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {OverviewBarVisibility, "OverviewBarVisibility"},
                    {OverviewSignalMeter, "OverviewSignalMeter"},
                    {OverviewPhantomLed, "OverviewPhantomLed"},
                    {OverviewPhaseLed, "OverviewPhaseLed"},
                    {OverviewPhantomLedTB, "OverviewPhantomLedTB"},
                    {OverviewPhaseLedTB, "OverviewPhaseLedTB"},
                    {OverviewGateMeter, "OverviewGateMeter"},
                    {OverviewInsert1, "OverviewInsert1"},
                    {OverviewInsert2, "OverviewInsert2"},
                    {OverviewSolo, "OverviewSolo"},
                    {OverviewMute, "OverviewMute"},
                    {OverviewFader, "OverviewFader"},
                    {OverviewCompressorMeter, "OverviewCompressorMeter"},
                    {OverviewChannelShortName, "OverviewChannelShortName"},
                    {OverviewGateMeterIn, "OverviewGateMeterIn"},
                    {OverviewDualLeds, "OverviewDualLeds"},
                    {OverviewMeterExpanded, "OverviewMeterExpanded"},
                    {OverviewBarSelect, "OverviewBarSelect"},
                    {DSPDeallocated, "DSPDeallocated"},
                    {GlobalStripControlsSelectSwitch, "GlobalStripControls.SelectSwitch"},
                    {OverviewBarRecallProtect, "OverviewBarRecallProtect"},
                    {OverviewChannelColor, "OverviewChannelColor"}
                });
            }
        }

        /// <summary>
        /// Called from Loaded. If there is no main window, or its DataContext is not the overview
        /// screen type, nothing is subscribed. Calling it twice without Unloaded in between
        /// attaches the handler twice.
        /// </summary>
        public void GenerateDockingPaneAndFindStore()
        {
            // Subscribing does not copy the current link mode, so PathLinkMode changes only on
            // later value changes.
            if (Application.Current.MainWindow?.DataContext is BookmarkStreamActivityQueue overviewScreen)
            {
                overviewScreen.OverviewScreenControlsLinkMode.ValueChanged += OnOverviewScreenControlsLinkModeChanged;
            }
        }

        /// <summary>
        /// Called from Unloaded. Removing a handler that was never attached is a no-op for C#
        /// events, so an Unloaded without a matching Loaded is harmless.
        /// </summary>
        public void OpenEmulatorAndFindStore()
        {
            if (Application.Current.MainWindow?.DataContext is BookmarkStreamActivityQueue overviewScreen)
            {
                overviewScreen.OverviewScreenControlsLinkMode.ValueChanged -= OnOverviewScreenControlsLinkModeChanged;
            }
        }

        /// <summary>
        /// Reads the value by looking up the main window's DataContext again rather than using
        /// sender. If that context is no longer the overview screen type, the change is ignored.
        /// </summary>
        private void OnOverviewScreenControlsLinkModeChanged(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow?.DataContext is BookmarkStreamActivityQueue overviewScreen)
            {
                PathLinkMode = overviewScreen.OverviewScreenControlsLinkMode.Value;
            }
        }

        /// <summary>
        /// Subscribes while the view is loaded, so that link-mode changes update this bar.
        /// </summary>
        private void OnLoaded(object parameter)
        {
            GenerateDockingPaneAndFindStore();
        }

        /// <summary>
        /// Unsubscribes when the view unloads; without this step, the main window's value would
        /// keep this bar reachable and still update it.
        /// </summary>
        private void OnUnloaded(object parameter)
        {
            OpenEmulatorAndFindStore();
        }

        /// <summary>
        /// Routes the gesture through the meter-expanded switch's press, rather than setting its
        /// state here.
        /// </summary>
        private void OnDoubleTouchUp()
        {
            OverviewMeterExpanded.SendPress();
        }
    }
}
