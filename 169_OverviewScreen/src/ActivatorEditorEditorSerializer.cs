/*
 * Presents one channel bar of the overview screen as a container of child control view models. The
 * constructor creates each LED, switch, meter, fader and label child and registers it with the
 * container. LoadInScope then binds each child to a named assigner control in a vector scope
 * indexed by the bar number. The loaded and unloaded commands attach and detach a handler that
 * keeps PathLinkMode in step with the link-mode value on the main window's data context, so they
 * are used in pairs. A double touch up recognised by the detector presses the meter-expanded
 * switch.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.GUIUtils;
using PRIRORA.TalbeVik;

using System.Windows;
using System.Windows.Input;
using PRIRORA.Severity;
using AttachedCommandBehavior;

namespace OverviewScreen {
    /// <summary>
    /// Each instance stands for one bar. Bars share the same control names and are told apart by
    /// ChannelBarNumber, which becomes the scope's Regular index.
    /// </summary>
    public class ActivatorEditorEditorSerializer : ContainerViewModel, ILoadsInAssignerScope {
        /// <summary>
        /// Static, so every bar logs through the same trace source. The constructor also hands it
        /// to the double-touch detector.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("OverviewChannelBarViewModel");

        #region Private Data

        /// <summary>
        /// Set once in the constructor. LoadInScope uses it as the Regular index under vector
        /// regularity.
        /// </summary>
        private readonly int channelBarNumber;
        private readonly int bankNumber;
        /// <summary>
        /// Not readonly: it starts at the enum default and is overwritten from the main window's
        /// link-mode value when the view loads and each time that value changes.
        /// </summary>
        private PathLinkMode pathLinkMode;
        /// <summary>
        /// Created in the constructor with OnDoubleTouchUp as its callback, and exposed through a
        /// property so the view can reach it.
        /// </summary>
        private readonly DeriveIfDoubleTouchUpFromTouchUp doubleTouchUpDetector;
        /// <summary>
        /// Every control field below is readonly and is assigned inside the AddChildren call in the
        /// constructor, so each one is non-null once construction returns.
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
        /// <summary>
        /// The view invokes both commands; their handlers ignore the command parameter.
        /// </summary>
        private readonly ICommand loadedCommand;
        private readonly ICommand unloadedCommand;

        #endregion Private Data

        #region Public Properties

        public int ChannelBarNumber { get { return channelBarNumber; } }

        public int BankNumber { get { return bankNumber; } }

        public PathLinkMode PathLinkMode { get { return pathLinkMode; } set { pathLinkMode = value; } }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp { get { return doubleTouchUpDetector; } }

        public LedAssignerControlViewModel OverviewBarVisibility { get { return overviewBarVisibility; } }

        public MeterViewModel OverviewSignalMeter { get { return overviewSignalMeter; } }

        public LedAssignerControlViewModel OverviewPhantomLed { get { return overviewPhantomLed; } }

        public LedAssignerControlViewModel OverviewPhaseLed { get { return overviewPhaseLed; } }

        public LedAssignerControlViewModel OverviewPhantomLedTB { get { return overviewPhantomLedTB; } }

        public LedAssignerControlViewModel OverviewPhaseLedTB { get { return overviewPhaseLedTB; } }

        public MeterViewModel OverviewGateMeter { get { return overviewGateMeter; } }

        public LedSwitchAssignerControlViewModel OverviewInsert1 { get { return overviewInsert1; } }

        public LedSwitchAssignerControlViewModel OverviewInsert2 { get { return overviewInsert2; } }

        public LedSwitchAssignerControlViewModel OverviewSolo { get { return overviewSolo; } }

        public LedSwitchAssignerControlViewModel OverviewMute { get { return overviewMute; } }

        public RealAssignerControlViewModel OverviewFader { get { return overviewFader; } }

        public MeterViewModel OverviewCompressorMeter { get { return overviewCompressorMeter; } }

        public LabelDisplayViewModel OverviewChannelShortName { get { return overviewChannelShortName; } }

        public LedAssignerControlViewModel OverviewGateMeterIn { get { return overviewGateMeterIn; } }

        public LedAssignerControlViewModel OverviewDualLeds { get { return overviewDualLeds; } }

        public LedSwitchAssignerControlViewModel OverviewMeterExpanded { get { return overviewMeterExpanded; } }

        public LedSwitchAssignerControlViewModel OverviewBarSelect { get { return overviewBarSelect; } }

        public LedAssignerControlViewModel DSPDeallocated { get { return dspDeallocated; } }

        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch { get { return globalStripControlsSelectSwitch; } }

        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect { get { return overviewBarRecallProtect; } }

        public LedAssignerControlViewModel OverviewChannelColor { get { return overviewChannelColor; } }

        public ICommand LoadedCommand { get { return loadedCommand; } }

        public ICommand UnloadedCommand { get { return unloadedCommand; } } 
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Only stores the numbers and builds objects. No assigner binding happens here; that is
        /// left to LoadInScope, which needs these children to exist.
        /// </summary>
        public ActivatorEditorEditorSerializer(int channelBarNumber, int bankNumber) {
            this.channelBarNumber = channelBarNumber;
            this.bankNumber = bankNumber;

            // Each assignment in this argument list stores the new child in its field and also
            // passes it to the container, so the field and the registered child are the same
            // object. Only the signal meter gets MaxDisplayBars = 6; the gate and compressor
            // meters keep the default.
            AddChildren(
                overviewBarVisibility = new LedAssignerControlViewModel(),
                overviewSignalMeter = new MeterViewModel { MaxDisplayBars = 6 },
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

            // OnLoaded and OnUnloaded in turn call the subscribe and unsubscribe methods of the
            // link-mode section.
            loadedCommand = new SimpleCommand { ExecuteDelegate = OnLoaded };
            unloadedCommand = new SimpleCommand { ExecuteDelegate = OnUnloaded };

            // The detector reports through the shared trace and calls OnDoubleTouchUp when it
            // recognises a double touch up.
            doubleTouchUpDetector = new DeriveIfDoubleTouchUpFromTouchUp(trace) {
                ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp
            };
        }

        #endregion Constructors

        #region ILoadsInAssignerScope Implementation
        /// <summary>
        /// Opens a child scope with an empty extension, which is disposed when the using block
        /// ends. It sets the scope to vector regularity with this bar's index, then builds each
        /// control from a map of child to control name. For bar 3, OverviewMute is built from the
        /// name "OverviewMute" at index 3. Each key is a distinct instance made in the constructor,
        /// so the dictionary initializer never meets a duplicate key. Adding a control needs both a
        /// field and an entry here.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope) {
            using (var scope = assignerScope.Extend("")) {
                
                // Regularity and index are set before BuildAssignerControls, so the controls are
                // built against this bar's index.
                scope.Regularity = AssignerRegularity.Vector;
                scope.Regular = ChannelBarNumber;

                // The select switch is the only entry whose name differs from its property name,
                // as a dotted name. Every other entry uses its property name.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { 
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
        #endregion ILoadsInAssignerScope Implementation

        #region Link Mode Subscription
        /// <summary>
        /// Called from OnLoaded. If there is no main window, or its data context is not a
        /// ReferenceInvokerEditorSerializer, nothing happens and PathLinkMode keeps its value.
        /// Otherwise it attaches the handler and copies the current value at once, so PathLinkMode
        /// is right before any change is raised. Each call adds one more handler, so calls are
        /// balanced by ChangeLineAndReplaceBuilder.
        /// </summary>
        public void ClearFunctionAndReplaceBuilder() {
            var viewModel = Application.Current.MainWindow?.DataContext as ReferenceInvokerEditorSerializer;
            if (viewModel != null) {
                viewModel.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
                PathLinkMode = viewModel.OverviewScreenControlsLinkMode.Value;
            }
        }

        /// <summary>
        /// Called from OnUnloaded. It removes the handler from whichever view model is the main
        /// window's data context at this moment, so it matches the subscription only while that
        /// context stays the same.
        /// </summary>
        public void ChangeLineAndReplaceBuilder() {
            var viewModel = Application.Current.MainWindow?.DataContext as ReferenceInvokerEditorSerializer;
            if (viewModel != null) {
                viewModel.OverviewScreenControlsLinkMode.ValueChanged -= LinkMode_ValueChanged;
            }
        }

        /// <summary>
        /// Ignores sender and re-reads the value through the main window's data context. If that
        /// context is no longer the expected view model, PathLinkMode is left unchanged.
        /// </summary>
        private void LinkMode_ValueChanged(object sender, EventArgs e) {
            var viewModel = Application.Current.MainWindow?.DataContext as ReferenceInvokerEditorSerializer;
            if (viewModel != null) {
                PathLinkMode = viewModel.OverviewScreenControlsLinkMode.Value;
            }
        }
        #endregion Link Mode Subscription

        #region Command Handlers
        private void OnLoaded(object o) {
            ClearFunctionAndReplaceBuilder();
        }

        private void OnUnloaded(object o) {
            ChangeLineAndReplaceBuilder();
        }

        /// <summary>
        /// A double touch up acts like a press of the meter-expanded switch, sent through that
        /// switch's view model.
        /// </summary>
        private void OnDoubleTouchUp() {
            OverviewMeterExpanded.SendPress();
        }
        #endregion Command Handlers
    }
}
