using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using PRIRORA.AssignerGroups;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using AttachedCommandBehavior;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

namespace OverviewScreen
{
    /// <summary>
    /// View model for one channel bar of the overview screen.
    /// </summary>
    /// <seealso cref="PRIRORA.UIFramework.Assigner.ContainerViewModel" />
    /// <seealso cref="PRIRORA.UIFramework.Assigner.ILoadsInAssignerScope" />
    public class StubManagerGroupAttribute : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OverviewChannelBarViewModel");

        /// <summary>
        /// Initializes a new instance of the <see cref="StubManagerGroupAttribute"/> class.
        /// </summary>
        /// <param name="channelBarNumber">The channel bar number.</param>
        /// <param name="bankNumber">The bank number.</param>
        public StubManagerGroupAttribute(int channelBarNumber, int bankNumber)
        {
            // The strip number runs 1 to 12 within its bank, as the owning bank creates it, and
            // becomes the regular index in LoadInScope.
            ChannelBarNumber = channelBarNumber;
            BankNumber = bankNumber;
            // Every child listed here must also appear in the dictionary in LoadInScope, or it is
            // never built against an assigner control and stays inert.
            AddChildren(new ViewModel[]
            {
                OverviewBarVisibility = new LedAssignerControlViewModel(),
                OverviewSignalMeter = new MeterViewModel { MaxDisplayBars = 6 },
                OverviewPhantomLed = new LedAssignerControlViewModel(),
                OverviewPhaseLed = new LedAssignerControlViewModel(),
                OverviewPhantomLedTB = new LedAssignerControlViewModel(),
                OverviewPhaseLedTB = new LedAssignerControlViewModel(),
                OverviewGateMeter = new MeterViewModel(),
                OverviewInsert1 = new LedSwitchAssignerControlViewModel(),
                OverviewInsert2 = new LedSwitchAssignerControlViewModel(),
                OverviewSolo = new LedSwitchAssignerControlViewModel(),
                OverviewMute = new LedSwitchAssignerControlViewModel(),
                OverviewFader = new RealAssignerControlViewModel(),
                OverviewCompressorMeter = new MeterViewModel(),
                OverviewChannelShortName = new LabelDisplayViewModel(),
                OverviewGateMeterIn = new LedAssignerControlViewModel(),
                OverviewDualLeds = new LedAssignerControlViewModel(),
                OverviewMeterExpanded = new LedSwitchAssignerControlViewModel(),
                OverviewBarSelect = new LedSwitchAssignerControlViewModel(),
                DSPDeallocated = new LedAssignerControlViewModel(),
                GlobalStripControlsSelectSwitch = new LedSwitchAssignerControlViewModel(),
                OverviewBarRecallProtect = new LedSwitchAssignerControlViewModel(),
                OverviewChannelColor = new LedAssignerControlViewModel()
            });

            // Touching the strip selects the channel; how the select is sent depends on the
            // overview screen controls link mode.
            SelectCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteSelect
            };
            // Loaded and Unloaded must stay paired, because each Loaded adds a handler to the main
            // window's link mode and only Unloaded removes it.
            LoadedCommand = new SimpleCommand
            {
                ExecuteDelegate = HookOverviewControls
            };
            UnloadedCommand = new SimpleCommand
            {
                ExecuteDelegate = UnhookOverviewControls
            };
            // A second touch-up recognised as a double touch toggles the expanded meter instead of
            // selecting again.
            DeriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(s_trace)
            {
                ActionToPerformOnDoubleTouchUp = ExecuteDoubleTouchUp
            };
        }

        /// <summary>
        /// Gets the channel bar number.
        /// </summary>
        /// <value>
        /// The channel bar number.
        /// </value>
        public int ChannelBarNumber { get; }

        /// <summary>
        /// Gets the bank number.
        /// </summary>
        /// <value>
        /// The bank number.
        /// </value>
        public int BankNumber { get; }

        /// <summary>
        /// Gets or sets the path link mode.
        /// </summary>
        /// <value>
        /// The path link mode.
        /// </value>
        public PathLinkMode PathLinkMode { get; set; }

        /// <summary>
        /// Gets the derive if double touch up from touch up.
        /// </summary>
        /// <value>
        /// The derive if double touch up from touch up.
        /// </value>
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp { get; }
        /// <summary>
        /// Gets the overview bar visibility.
        /// </summary>
        /// <value>
        /// The overview bar visibility.
        /// </value>
        public LedAssignerControlViewModel OverviewBarVisibility { get; }
        /// <summary>
        /// Gets the overview signal meter.
        /// </summary>
        /// <value>
        /// The overview signal meter.
        /// </value>
        public MeterViewModel OverviewSignalMeter { get; }
        /// <summary>
        /// Gets the overview phantom led.
        /// </summary>
        /// <value>
        /// The overview phantom led.
        /// </value>
        public LedAssignerControlViewModel OverviewPhantomLed { get; }
        /// <summary>
        /// Gets the overview phase led.
        /// </summary>
        /// <value>
        /// The overview phase led.
        /// </value>
        public LedAssignerControlViewModel OverviewPhaseLed { get; }
        /// <summary>
        /// Gets the overview phantom led tb.
        /// </summary>
        /// <value>
        /// The overview phantom led tb.
        /// </value>
        public LedAssignerControlViewModel OverviewPhantomLedTB { get; }
        /// <summary>
        /// Gets the overview phase led tb.
        /// </summary>
        /// <value>
        /// The overview phase led tb.
        /// </value>
        public LedAssignerControlViewModel OverviewPhaseLedTB { get; }
        /// <summary>
        /// Gets the overview gate meter.
        /// </summary>
        /// <value>
        /// The overview gate meter.
        /// </value>
        public MeterViewModel OverviewGateMeter { get; }
        /// <summary>
        /// Gets the overview insert1.
        /// </summary>
        /// <value>
        /// The overview insert1.
        /// </value>
        public LedSwitchAssignerControlViewModel OverviewInsert1 { get; }
        /// <summary>
        /// Gets the overview insert2.
        /// </summary>
        /// <value>
        /// The overview insert2.
        /// </value>
        public LedSwitchAssignerControlViewModel OverviewInsert2 { get; }
        /// <summary>
        /// Gets the overview solo.
        /// </summary>
        /// <value>
        /// The overview solo.
        /// </value>
        public LedSwitchAssignerControlViewModel OverviewSolo { get; }
        /// <summary>
        /// Gets the overview mute.
        /// </summary>
        /// <value>
        /// The overview mute.
        /// </value>
        public LedSwitchAssignerControlViewModel OverviewMute { get; }
        /// <summary>
        /// Gets the overview fader.
        /// </summary>
        /// <value>
        /// The overview fader.
        /// </value>
        public RealAssignerControlViewModel OverviewFader { get; }
        /// <summary>
        /// Gets the overview compressor meter.
        /// </summary>
        /// <value>
        /// The overview compressor meter.
        /// </value>
        public MeterViewModel OverviewCompressorMeter { get; }
        /// <summary>
        /// Gets the overview name of the channel short.
        /// </summary>
        /// <value>
        /// The overview name of the channel short.
        /// </value>
        public LabelDisplayViewModel OverviewChannelShortName { get; }
        /// <summary>
        /// Gets the overview gate meter in.
        /// </summary>
        /// <value>
        /// The overview gate meter in.
        /// </value>
        public LedAssignerControlViewModel OverviewGateMeterIn { get; }
        /// <summary>
        /// Gets the overview dual leds.
        /// </summary>
        /// <value>
        /// The overview dual leds.
        /// </value>
        public LedAssignerControlViewModel OverviewDualLeds { get; }
        /// <summary>
        /// Gets the overview meter expanded.
        /// </summary>
        /// <value>
        /// The overview meter expanded.
        /// </value>
        public LedSwitchAssignerControlViewModel OverviewMeterExpanded { get; }
        /// <summary>
        /// Gets the overview bar select.
        /// </summary>
        /// <value>
        /// The overview bar select.
        /// </value>
        public LedSwitchAssignerControlViewModel OverviewBarSelect { get; }
        /// <summary>
        /// Gets the dsp deallocated.
        /// </summary>
        /// <value>
        /// The dsp deallocated.
        /// </value>
        public LedAssignerControlViewModel DSPDeallocated { get; }
        /// <summary>
        /// Gets the global strip controls select switch.
        /// </summary>
        /// <value>
        /// The global strip controls select switch.
        /// </value>
        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch { get; }
        /// <summary>
        /// Gets the overview bar recall protect.
        /// </summary>
        /// <value>
        /// The overview bar recall protect.
        /// </value>
        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect { get; }
        /// <summary>
        /// Gets the overview color of the channel.
        /// </summary>
        /// <value>
        /// The overview color of the channel.
        /// </value>
        public LedAssignerControlViewModel OverviewChannelColor { get; }

        /// <summary>
        /// Gets the select command.
        /// </summary>
        /// <value>
        /// The select command.
        /// </value>
        public ICommand SelectCommand { get; }

        /// <summary>
        /// Gets the loaded command.
        /// </summary>
        /// <value>
        /// The loaded command.
        /// </value>
        public ICommand LoadedCommand { get; }

        /// <summary>
        /// Gets the unloaded command.
        /// </summary>
        /// <value>
        /// The unloaded command.
        /// </value>
        public ICommand UnloadedCommand { get; }

        /// <summary>
        /// Loads the in scope.
        /// </summary>
        /// <param name="assignerScope">The assigner scope.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The extended scope narrows the parent's scope to this strip, and disposing it at the
            // end of the block ends that narrowing.
            using (AssignerScope childScope = assignerScope.Extend("")) {
                // Regular regularity with the strip number makes each control name resolve to this
                // strip's instance, so strip 3 of a bank binds to index 3 of that bank's controls.
                childScope.Regularity = AssignerRegularity.Regular;
                childScope.Regular = ChannelBarNumber;

                // The string keys are the assigner control names and must match the console's
                // names exactly; the select switch is the one name with a dotted path.
                childScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string> {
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
        /// Selects this channel bar, depending on the overview screen controls link mode.
        /// </summary>
        public void ExitSolutionAndClearServer()
        {
            // The main window's DataContext carries the overview screen controls link mode, so
            // nothing can be sent before it is set.
            var viewModel = Application.Current.MainWindow?.DataContext as DirectoryStreamGroupAttribute;
            if (viewModel != null) {
                // In orthogonal link mode the strip's own bar select is switched on; in any other
                // mode a press goes to the global strip controls select switch.
                if (viewModel.OverviewScreenControlsLinkMode.Value == PathLinkMode.Orthogonal) {
                    OverviewBarSelect.SendOn();
                }
                else {
                    GlobalStripControlsSelectSwitch.SendPress();
                }
            }
            else
                s_trace.TraceEvent(TraceEventType.Error, 0, 
                    "Select: 'MainWindow.DataContext is Root' was null.");
        }

        /// <summary>
        /// Hooks the overview screen controls link mode change.
        /// </summary>
        public void nextCancelAndpropStoreLength()
        {
            // Without a main window model no handler is added, and PathLinkMode then keeps its
            // last value until a later hook succeeds.
            var viewModel = Application.Current.MainWindow?.DataContext as DirectoryStreamGroupAttribute;
            if (viewModel != null) {
                // The handler is attached with no guard, so a second Loaded without an Unloaded in
                // between adds it twice.
                viewModel.OverviewScreenControlsLinkMode.ValueChanged += OnOverviewScreenControlsLinkModeChanged;
            }
        }

        /// <summary>
        /// Unhooks the overview screen controls link mode change.
        /// </summary>
        public void FreePackageAndClearServer()
        {
            // Removing the handler only works while the same main window model is still the
            // DataContext; if it has changed, the old model keeps a reference to this strip.
            var viewModel = Application.Current.MainWindow?.DataContext as DirectoryStreamGroupAttribute;
            if (viewModel != null) {
                viewModel.OverviewScreenControlsLinkMode.ValueChanged -= OnOverviewScreenControlsLinkModeChanged;
            }
        }

        /// <summary>
        /// Takes over the changed overview screen controls link mode.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnOverviewScreenControlsLinkModeChanged(object sender, EventArgs e)
        {
            // The new value is read back from the main window model rather than from the sender.
            var viewModel = Application.Current.MainWindow?.DataContext as DirectoryStreamGroupAttribute;
            if (viewModel != null) {
                // PathLinkMode only follows changes made after hooking; the value at hook time is
                // not copied.
                PathLinkMode = viewModel.OverviewScreenControlsLinkMode.Value;
            }
        }

        /// <summary>
        /// Executes the select.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteSelect(object parameter)
        {
            ExitSolutionAndClearServer();
        }
        /// <summary>
        /// Hooks the overview controls.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void HookOverviewControls(object param)
        {
            // Invoked by the view's Loaded command; the parameter is ignored.
            nextCancelAndpropStoreLength();
        }
        /// <summary>
        /// Unhooks the overview controls.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void UnhookOverviewControls(object param)
        {
            // Invoked by the view's Unloaded command; the parameter is ignored.
            FreePackageAndClearServer();
        }
        /// <summary>
        /// Executes the double touch up from touch up.
        /// </summary>
        private void ExecuteDoubleTouchUp()
        {
            // Pressing the expanded meter switch lets the console decide the new state instead of
            // setting it here.
            OverviewMeterExpanded.SendPress();
        }
    }
}
