/*
 * View model for one bar of an overview screen: it owns a fixed set of child control view models,
 * binds them by name to an assigner scope keyed to its channel bar number, and mirrors a link mode
 * held by the main window's data context. The constructor creates the children, the two lifecycle
 * commands and the double touch-up helper. LoadInScope registers the children, and it can run
 * separately from the lifecycle commands. The loaded command subscribes to the main window's
 * link-mode changes and copies the current value. The unloaded command removes that subscription.
 * A detected double touch-up sends a press to the meter-expanded switch.
 */
using System;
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
    public class GroupEventArgsDriveConverter : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Static, so one trace source is shared by every instance; the constructor hands it to the
        /// double touch-up helper.
        /// </summary>
        private static readonly SeverityTraceSource SourceToken = new SeverityTraceSource("OverviewChannelBarViewModel");

        /// <summary>
        /// Set once in the constructor; LoadInScope uses it as the per-strip index of the assigner
        /// scope.
        /// </summary>
        private readonly int _channelBarNumber;
        /// <summary>
        /// Set once in the constructor and only exposed through BankNumber here.
        /// </summary>
        private readonly int _bankNumber;
        /// <summary>
        /// The only mutable state: it is written when the item loads, by each link-mode change
        /// event, and by any caller of the public setter.
        /// </summary>
        private PathLinkMode _pathLinkMode;
        /// <summary>
        /// Created in the constructor with the shared trace source and exposed so the view can feed
        /// it touch input; its double touch-up action is OpenPanStripSettings.
        /// </summary>
        private readonly DeriveIfDoubleTouchUpFromTouchUp _deriveIfDoubleTouchUpFromTouchUp;
        private readonly LedAssignerControlViewModel _overviewBarVisibility;
        private readonly MeterViewModel _overviewSignalMeter;
        private readonly LedAssignerControlViewModel _overviewPhantomLed;
        private readonly LedAssignerControlViewModel _overviewPhaseLed;
        private readonly LedAssignerControlViewModel _overviewPhantomLedTB;
        private readonly LedAssignerControlViewModel _overviewPhaseLedTB;
        private readonly MeterViewModel _overviewGateMeter;
        private readonly LedSwitchAssignerControlViewModel _overviewInsert1;
        private readonly LedSwitchAssignerControlViewModel _overviewInsert2;
        private readonly LedSwitchAssignerControlViewModel _overviewSolo;
        private readonly LedSwitchAssignerControlViewModel _overviewMute;
        private readonly RealAssignerControlViewModel _overviewFader;
        private readonly MeterViewModel _overviewCompressorMeter;
        private readonly LabelDisplayViewModel _overviewChannelShortName;
        private readonly LedAssignerControlViewModel _overviewGateMeterIn;
        private readonly LedAssignerControlViewModel _overviewDualLeds;
        private readonly LedSwitchAssignerControlViewModel _overviewMeterExpanded;
        private readonly LedSwitchAssignerControlViewModel _overviewBarSelect;
        private readonly LedAssignerControlViewModel _dSPDeallocated;
        private readonly LedSwitchAssignerControlViewModel _globalStripControlsSelectSwitch;
        private readonly LedSwitchAssignerControlViewModel _overviewBarRecallProtect;
        private readonly LedAssignerControlViewModel _overviewChannelColor;
        /// <summary>
        /// Bound by the view; the loaded and unloaded commands form a pair, so every load should be
        /// matched by an unload.
        /// </summary>
        private readonly ICommand _loadedCommand;
        private readonly ICommand _unloadedCommand;

        public int ChannelBarNumber
        {
            get { return _channelBarNumber; }
        }

        public int BankNumber
        {
            get { return _bankNumber; }
        }

        /// <summary>
        /// The setter is public, but a later link-mode change or load overwrites whatever value was
        /// set.
        /// </summary>
        public PathLinkMode PathLinkMode
        {
            get { return _pathLinkMode; }
            set { _pathLinkMode = value; }
        }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get { return _deriveIfDoubleTouchUpFromTouchUp; }
        }

        public LedAssignerControlViewModel OverviewBarVisibility
        {
            get { return _overviewBarVisibility; }
        }

        public MeterViewModel OverviewSignalMeter
        {
            get { return _overviewSignalMeter; }
        }

        public LedAssignerControlViewModel OverviewPhantomLed
        {
            get { return _overviewPhantomLed; }
        }

        public LedAssignerControlViewModel OverviewPhaseLed
        {
            get { return _overviewPhaseLed; }
        }

        public LedAssignerControlViewModel OverviewPhantomLedTB
        {
            get { return _overviewPhantomLedTB; }
        }

        public LedAssignerControlViewModel OverviewPhaseLedTB
        {
            get { return _overviewPhaseLedTB; }
        }

        public MeterViewModel OverviewGateMeter
        {
            get { return _overviewGateMeter; }
        }

        public LedSwitchAssignerControlViewModel OverviewInsert1
        {
            get { return _overviewInsert1; }
        }

        public LedSwitchAssignerControlViewModel OverviewInsert2
        {
            get { return _overviewInsert2; }
        }

        public LedSwitchAssignerControlViewModel OverviewSolo
        {
            get { return _overviewSolo; }
        }

        public LedSwitchAssignerControlViewModel OverviewMute
        {
            get { return _overviewMute; }
        }

        public RealAssignerControlViewModel OverviewFader
        {
            get { return _overviewFader; }
        }

        public MeterViewModel OverviewCompressorMeter
        {
            get { return _overviewCompressorMeter; }
        }

        public LabelDisplayViewModel OverviewChannelShortName
        {
            get { return _overviewChannelShortName; }
        }

        public LedAssignerControlViewModel OverviewGateMeterIn
        {
            get { return _overviewGateMeterIn; }
        }

        public LedAssignerControlViewModel OverviewDualLeds
        {
            get { return _overviewDualLeds; }
        }

        public LedSwitchAssignerControlViewModel OverviewMeterExpanded
        {
            get { return _overviewMeterExpanded; }
        }

        public LedSwitchAssignerControlViewModel OverviewBarSelect
        {
            get { return _overviewBarSelect; }
        }

        public LedAssignerControlViewModel DSPDeallocated
        {
            get { return _dSPDeallocated; }
        }

        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch
        {
            get { return _globalStripControlsSelectSwitch; }
        }

        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect
        {
            get { return _overviewBarRecallProtect; }
        }

        public LedAssignerControlViewModel OverviewChannelColor
        {
            get { return _overviewChannelColor; }
        }

        public ICommand LoadedCommand
        {
            get { return _loadedCommand; }
        }

        public ICommand UnloadedCommand
        {
            get { return _unloadedCommand; }
        }

        /// <summary>
        /// Each child field is assigned inside the AddChildren argument list, so creation and
        /// registration happen in one expression; readonly fields can only be assigned here. The
        /// signal meter is the only child configured, with MaxDisplayBars = 6; every other child
        /// keeps its defaults.
        /// </summary>
        public GroupEventArgsDriveConverter(int channelBarNumber, int bankNumber)
        {
            _channelBarNumber = channelBarNumber;
            _bankNumber = bankNumber;

            // Children
            AddChildren(
              _overviewBarVisibility = new LedAssignerControlViewModel(),
              _overviewSignalMeter = new MeterViewModel { MaxDisplayBars = 6 },
              _overviewPhantomLed = new LedAssignerControlViewModel(),
              _overviewPhaseLed = new LedAssignerControlViewModel(),
              _overviewPhantomLedTB = new LedAssignerControlViewModel(),
              _overviewPhaseLedTB = new LedAssignerControlViewModel(),
              _overviewGateMeter = new MeterViewModel(),
              _overviewInsert1 = new LedSwitchAssignerControlViewModel(),
              _overviewInsert2 = new LedSwitchAssignerControlViewModel(),
              _overviewSolo = new LedSwitchAssignerControlViewModel(),
              _overviewMute = new LedSwitchAssignerControlViewModel(),
              _overviewFader = new RealAssignerControlViewModel(),
              _overviewCompressorMeter = new MeterViewModel(),
              _overviewChannelShortName = new LabelDisplayViewModel(),
              _overviewGateMeterIn = new LedAssignerControlViewModel(),
              _overviewDualLeds = new LedAssignerControlViewModel(),
              _overviewMeterExpanded = new LedSwitchAssignerControlViewModel(),
              _overviewBarSelect = new LedSwitchAssignerControlViewModel(),
              _dSPDeallocated = new LedAssignerControlViewModel(),
              _globalStripControlsSelectSwitch = new LedSwitchAssignerControlViewModel(),
              _overviewBarRecallProtect = new LedSwitchAssignerControlViewModel(),
              _overviewChannelColor = new LedAssignerControlViewModel());
            // The commands only wrap private handlers, so nothing is subscribed until the view
            // executes LoadedCommand.
            _loadedCommand = new SimpleCommand { ExecuteDelegate = GroupItem_Loaded };
            _unloadedCommand = new SimpleCommand { ExecuteDelegate = GroupItem_Unloaded };

            // Only the double touch-up action is set on the helper; a single touch-up has no
            // action configured here.
            _deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(SourceToken)
            {
                ActionToPerformOnDoubleTouchUp = OpenPanStripSettings
            };
        }

        /// <summary>
        /// Registers every child control under a name in a child scope of the given one. The
        /// dictionary initializer calls Add, so registering the same control twice would throw an
        /// ArgumentException before BuildAssignerControls runs. The names match the property names,
        /// except the select switch, which uses the dotted name "GlobalStripControls.SelectSwitch".
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The using block disposes the extended scope once the controls are built, even if
            // building throws, so the PerStrip settings below apply only to this bar's
            // registration.
            using (AssignerScope scope = assignerScope.Extend(string.Empty))
            {
                // Marks the scope as per strip, with the bar number as the strip. For example, a
                // bar created with channelBarNumber 3 builds its controls with Regular = 3.
                scope.Regularity = AssignerRegularity.PerStrip;
                scope.Regular = ChannelBarNumber;

                scope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                  { this.OverviewBarVisibility, "OverviewBarVisibility" },
                  { this.OverviewSignalMeter, "OverviewSignalMeter" },
                  { this.OverviewPhantomLed, "OverviewPhantomLed" },
                  { this.OverviewPhaseLed, "OverviewPhaseLed" },
                  { this.OverviewPhantomLedTB, "OverviewPhantomLedTB" },
                  { this.OverviewPhaseLedTB, "OverviewPhaseLedTB" },
                  { this.OverviewGateMeter, "OverviewGateMeter" },
                  { this.OverviewInsert1, "OverviewInsert1" },
                  { this.OverviewInsert2, "OverviewInsert2" },
                  { this.OverviewSolo, "OverviewSolo" },
                  { this.OverviewMute, "OverviewMute" },
                  { this.OverviewFader, "OverviewFader" },
                  { this.OverviewCompressorMeter, "OverviewCompressorMeter" },
                  { this.OverviewChannelShortName, "OverviewChannelShortName" },
                  { this.OverviewGateMeterIn, "OverviewGateMeterIn" },
                  { this.OverviewDualLeds, "OverviewDualLeds" },
                  { this.OverviewMeterExpanded, "OverviewMeterExpanded" },
                  { this.OverviewBarSelect, "OverviewBarSelect" },
                  { this.DSPDeallocated, "DSPDeallocated" },
                  { this.GlobalStripControlsSelectSwitch, "GlobalStripControls.SelectSwitch" },
                  { this.OverviewBarRecallProtect, "OverviewBarRecallProtect" },
                  { this.OverviewChannelColor, "OverviewChannelColor" }
                });
            }
        }

        /// <summary>
        /// Runs from the loaded command. If there is no main window, or its DataContext is not a
        /// ContextTableDriveConverter, it does nothing, and PathLinkMode keeps its earlier value.
        /// </summary>
        public void PublishActionAndAddCommand()
        {
            System.Windows.Window currentTopLevelHostingWindow = System.Windows.Application.Current.MainWindow;
            if (currentTopLevelHostingWindow != null)
            {
                ContextTableDriveConverter currentDataContext = currentTopLevelHostingWindow.DataContext as ContextTableDriveConverter;
                if (currentDataContext != null)
                {
                    // The handler is attached before the current value is read, so a change that
                    // arrives after the read is still picked up. Executing the loaded command
                    // twice without an unload attaches the handler twice, and each change then
                    // sets PathLinkMode twice.
                    currentDataContext.OverviewScreenControlsLinkMode.ValueChanged += this.CurrentDataContext_ValueChanged;
                    // Seeds PathLinkMode with the current value, because the handler only fires on
                    // later changes.
                    this.PathLinkMode = currentDataContext.OverviewScreenControlsLinkMode.Value;
                }
            }
        }

        /// <summary>
        /// Runs from the unloaded command and detaches the handler from the current main window's
        /// data context. If that lookup finds no ContextTableDriveConverter, nothing is detached.
        /// </summary>
        public void UnregisterBookmarkAndAddCommand()
        {
            System.Windows.Window currentTopLevelHostingWindow = System.Windows.Application.Current.MainWindow;
            if (currentTopLevelHostingWindow != null)
            {
                ContextTableDriveConverter currentDataContext = currentTopLevelHostingWindow.DataContext as ContextTableDriveConverter;
                if (currentDataContext != null)
                {
                    currentDataContext.OverviewScreenControlsLinkMode.ValueChanged -= this.CurrentDataContext_ValueChanged;
                }
            }
        }


        /// <summary>
        /// Ignores sender and re-reads the value from the main window's data context. The ?.
        /// operator turns a missing main window into null, so the update is skipped instead of
        /// throwing.
        /// </summary>
        private void CurrentDataContext_ValueChanged(object sender, EventArgs e)
        {
            ContextTableDriveConverter currentDataContext = System.Windows.Application.Current.MainWindow?.DataContext as ContextTableDriveConverter;
            if(currentDataContext!=null)
            {
                // PathLinkMode is read on load and again here, when the screen's link mode
                // changes.
                this.PathLinkMode = currentDataContext.OverviewScreenControlsLinkMode.Value;
            }
        }

        /// <summary>
        /// The command parameter is ignored; loading only performs the subscribe-and-read step.
        /// </summary>
        private void GroupItem_Loaded(object parameter)
        {
            this.PublishActionAndAddCommand();
        }

        /// <summary>
        /// The command parameter is ignored; unloading only removes the link-mode handler.
        /// </summary>
        private void GroupItem_Unloaded(object parameter)
        {
            this.UnregisterBookmarkAndAddCommand();
        }


        /// <summary>
        /// Called by the double touch-up helper. It simulates a press on the meter-expanded switch,
        /// so the effect is whatever that switch's assigned control does on a press.
        /// </summary>
        private void OpenPanStripSettings()
        {
            this.OverviewMeterExpanded.SendPress();
        }
    }
}
