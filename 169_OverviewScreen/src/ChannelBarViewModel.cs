namespace OverviewScreen
{
    using System.Windows;
    using System.Windows.Input;

    using AttachedCommandBehavior;

    using PRIRORA.AssignerLib;
    using PRIRORA.GUICommon.ViewModels;
    using PRIRORA.GUIUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.Severity;
    using PRIRORA.UIConfig.Resources.Assigner;
    using PRIRORA.UIConfig.Resources.Language;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Tooltips;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a ViewModel for a single channel bar on the overview screen.
    /// </summary>
    public class ChannelBarViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OverviewChannelBarViewModel");

        #region Member Variable
        /// <summary> Stores the channel Bar Number. </summary>
        private readonly int channelBarNumber;

        /// <summary> Stores the bank Number. </summary>
        private readonly int bankNumber;

        /// <summary>Stores the path link mode.</summary>
        private PathLinkMode pathLinkMode;

        /// <summary> The Double Touch up detection event  </summary>
        private readonly DeriveIfDoubleTouchUpFromTouchUp deriveIfDoubleTouchUpFromTouchUp;

        /// <summary>
        /// Overview Bar Visibility Led
        /// </summary>
        private readonly LedAssignerControlViewModel overviewBarVisibility;

        /// <summary>
        /// Overview Signal Meter
        /// </summary>
        private readonly MeterViewModel overviewSignalMeter;

        /// <summary>
        /// Overview Phantom Led
        /// </summary>
        private readonly LedAssignerControlViewModel overviewPhantomLed;

        /// <summary>
        /// Overview Phase Led
        /// </summary>
        private readonly LedAssignerControlViewModel overviewPhaseLed;

        /// <summary>
        /// Overview Phantom Led Touchback
        /// </summary>
        private readonly LedAssignerControlViewModel overviewPhantomLedTB;

        /// <summary>
        /// Overview Phase Led Touchback
        /// </summary>
        private readonly LedAssignerControlViewModel overviewPhaseLedTB;

        /// <summary>
        /// Overview Gate Meter
        /// </summary>
        private readonly MeterViewModel overviewGateMeter;

        /// <summary>
        /// Overview Insert 1 
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel overviewInsert1;

        /// <summary>
        /// Overview Insert 2
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel overviewInsert2;

        /// <summary>
        /// Overview Solo
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel overviewSolo;

        /// <summary>
        /// Overview Mute
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel overviewMute;

        /// <summary>
        /// Overview Fader
        /// </summary>
        private readonly RealAssignerControlViewModel overviewFader;

        /// <summary>
        /// Overview Compressor Gate Meter
        /// </summary>
        private readonly MeterViewModel overviewCompressorMeter;

        /// <summary>
        /// Overview Channel Short Name
        /// </summary>
        private readonly LabelDisplayViewModel overviewChannelShortName;

        /// <summary>
        /// Overview Gate Meter in
        /// </summary>
        private readonly LedAssignerControlViewModel overviewGateMeterIn;

        /// <summary>
        /// Overview Dual Leds
        /// </summary>
        private readonly LedAssignerControlViewModel overviewDualLeds;

        /// <summary>
        /// Overview Maximised 
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel overviewMeterExpanded;

        /// <summary> Overview Select/Streo Switch. </summary>
        private readonly LedSwitchAssignerControlViewModel overviewBarSelect;

        /// <summary>Led to show if a DSP has been allocated or not.</summary>
        private readonly LedAssignerControlViewModel dspDeallocated;

        /// <summary>
        /// Global Strip Controls Select Switch
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel globalStripControlsSelectSwitch;

        /// <summary> Overview Bar Recall Protect. </summary>
        private readonly LedSwitchAssignerControlViewModel overviewBarRecallProtect;

        /// <summary> Overview Channel Colour. </summary>
        private readonly LedAssignerControlViewModel overviewChannelColor;

        /// <summary>Stores the load channel bar to scope.</summary>
        private readonly ICommand loadedCommand;

        /// <summary>Stores the unload channel bar to scope.</summary>
        private readonly ICommand unloadedCommand;
        #endregion

        #region Public Properties

        /// <summary>Gets the Channel Bar number.</summary>
        public int ChannelBarNumber => this.channelBarNumber;

        /// <summary>Gets the Bank number.</summary>
        public int BankNumber => this.bankNumber;

        /// <summary>Gets or sets the pathLinkMode.</summary>
        public PathLinkMode PathLinkMode
        {
            get
            {
                return this.pathLinkMode;
            }

            set
            {
                // Plain field store that raises no change notification. Until the first link mode
                // change it holds the enum's default value.
                this.pathLinkMode = value;
            }
        }

        /// <summary> Gets the Double Touch up detection event </summary>
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get { return this.deriveIfDoubleTouchUpFromTouchUp; }
        }

        /// <summary>
        /// Gets the Overview Bar Visibility Led
        /// </summary>
        public LedAssignerControlViewModel OverviewBarVisibility
        {
            get { return this.overviewBarVisibility; }
        }

        /// <summary>
        /// Gets the Overview Signal Meter
        /// </summary>
        public MeterViewModel OverviewSignalMeter
        {
            get { return this.overviewSignalMeter; }
        }

        /// <summary>
        /// Gets the Overview Phantom Led
        /// </summary>
        public LedAssignerControlViewModel OverviewPhantomLed
        {
            get { return this.overviewPhantomLed; }
        }

        /// <summary>
        /// Gets the Overview Phase Led
        /// </summary>
        public LedAssignerControlViewModel OverviewPhaseLed
        {
            get { return this.overviewPhaseLed; }
        }

        /// <summary>
        /// Gets the Overview Phantom Led Touchback
        /// </summary>
        public LedAssignerControlViewModel OverviewPhantomLedTB
        {
            get { return this.overviewPhantomLedTB; }
        }

        /// <summary>
        /// Gets the Overview Phase Led Touchback
        /// </summary>
        public LedAssignerControlViewModel OverviewPhaseLedTB
        {
            get { return this.overviewPhaseLedTB; }
        }

        /// <summary>
        /// Gets the Overview Gate Meter
        /// </summary>
        public MeterViewModel OverviewGateMeter
        {
            get { return this.overviewGateMeter; }
        }

        /// <summary>
        /// Gets the Overview Insert 1 touch meter
        /// </summary>
        public LedSwitchAssignerControlViewModel OverviewInsert1
        {
            get { return this.overviewInsert1; }
        }

        /// <summary>
        /// Gets the Overview Insert 2 touch meter
        /// </summary>
        public LedSwitchAssignerControlViewModel OverviewInsert2
        {
            get { return this.overviewInsert2; }
        }

        /// <summary>
        /// Gets the Overview Solo touch meter
        /// </summary>
        public LedSwitchAssignerControlViewModel OverviewSolo
        {
            get { return this.overviewSolo; }
        }

        /// <summary>
        /// Gets the Overview Mute touch meter
        /// </summary>
        public LedSwitchAssignerControlViewModel OverviewMute
        {
            get { return this.overviewMute; }
        }

        /// <summary>
        /// Gets the Overview Fader
        /// </summary>
        public RealAssignerControlViewModel OverviewFader
        {
            get { return this.overviewFader; }
        }

        /// <summary>
        /// Gets the Overview Compressor Gate Meter
        /// </summary>
        public MeterViewModel OverviewCompressorMeter
        {
            get { return this.overviewCompressorMeter; }
        }

        /// <summary>
        /// Gets the Overview Channel Short Name
        /// </summary>
        public LabelDisplayViewModel OverviewChannelShortName
        {
            get { return this.overviewChannelShortName; }
        }

        /// <summary>
        /// Gets the Overview Gate Meter in
        /// </summary>
        public LedAssignerControlViewModel OverviewGateMeterIn
        {
            get { return this.overviewGateMeterIn; }
        }

        /// <summary>
        /// Gets the Overview Dual Leds
        /// </summary>
        public LedAssignerControlViewModel OverviewDualLeds
        {
            get { return this.overviewDualLeds; }
        }

        /// <summary>
        /// Gets the Overview Maximised 
        /// </summary>
        public LedSwitchAssignerControlViewModel OverviewMeterExpanded
        {
            get { return this.overviewMeterExpanded; }
        }

        /// <summary>Gets the overview bar select.</summary>
        public LedSwitchAssignerControlViewModel OverviewBarSelect
        {
            get { return this.overviewBarSelect; }
        }

        /// <summary>Gets the DSPDeallocated.</summary>
        public LedAssignerControlViewModel DSPDeallocated
        {
            get { return this.dspDeallocated; }
        }

        /// <summary>
        /// Gets the Global Strip Controls Select Switch.
        /// </summary>
        /// <value>
        /// The Global Strip Controls.
        /// </value>
        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch
        {
            get
            {
                return this.globalStripControlsSelectSwitch;
            }
        }

        /// <summary>Gets the overview bar recall protect.</summary>
        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect
        {
            get { return this.overviewBarRecallProtect; }
        }

        /// <summary>Gets the overview channel colour.</summary>
        public LedAssignerControlViewModel OverviewChannelColor
        {
            get { return this.overviewChannelColor; }
        }

        /// <summary>Gets the load channel bar to scope function.</summary>
        public ICommand LoadedCommand
        {
            get { return this.loadedCommand; }
        }

        /// <summary>Gets the unload channel bar to scope function.</summary>
        public ICommand UnloadedCommand
        {
            get { return this.unloadedCommand; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelBarViewModel"/> class.
        /// </summary>
        /// <param name="channelBarNumber">Channel Bar Number</param>
        /// <param name="bankNumber">Bank Number</param>
        public ChannelBarViewModel(int channelBarNumber, int bankNumber)
        {
            // The pair identifies the bar, but only ChannelBarNumber is used when binding assigner
            // controls in LoadInScope.
            this.channelBarNumber = channelBarNumber;
            this.bankNumber = bankNumber;

            // Each field is assigned inside this call, so the child is both stored and registered.
            // Adding a control needs a field, a property, an entry here and an entry in
            // LoadInScope's dictionary. Only the signal meter caps its display at 6 bars; the
            // other meters keep their defaults.
            this.AddChildren(
                this.overviewBarVisibility = new LedAssignerControlViewModel(),
                this.overviewSignalMeter = new MeterViewModel { MaxDisplayBars = 6 },
                this.overviewPhantomLed = new LedAssignerControlViewModel(),
                this.overviewPhaseLed = new LedAssignerControlViewModel(),
                this.overviewPhantomLedTB = new LedAssignerControlViewModel(),
                this.overviewPhaseLedTB = new LedAssignerControlViewModel(),
                this.overviewGateMeter = new MeterViewModel(),
                this.overviewInsert1 = new LedSwitchAssignerControlViewModel(),
                this.overviewInsert2 = new LedSwitchAssignerControlViewModel(),
                this.overviewSolo = new LedSwitchAssignerControlViewModel(),
                this.overviewMute = new LedSwitchAssignerControlViewModel(),
                this.overviewFader = new RealAssignerControlViewModel(),
                this.overviewCompressorMeter = new MeterViewModel(),
                this.overviewChannelShortName = new LabelDisplayViewModel(),
                this.overviewGateMeterIn = new LedAssignerControlViewModel(),
                this.overviewDualLeds = new LedAssignerControlViewModel(),
                this.overviewMeterExpanded = new LedSwitchAssignerControlViewModel(),
                this.overviewBarSelect = new LedSwitchAssignerControlViewModel(),
                this.dspDeallocated = new LedAssignerControlViewModel(),
                this.globalStripControlsSelectSwitch = new LedSwitchAssignerControlViewModel(),
                this.overviewBarRecallProtect = new LedSwitchAssignerControlViewModel(),
                this.overviewChannelColor = new LedAssignerControlViewModel());

            // Loading subscribes to link mode changes and unloading removes that subscription. The
            // event keeps this bar reachable only between the two.
            this.loadedCommand = new SimpleCommand { ExecuteDelegate = this.OnLoaded };
            this.unloadedCommand = new SimpleCommand { ExecuteDelegate = this.OnUnloaded };

            // Class for derive if a control is double touched up from touch up
            this.deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(s_trace);
            // A detected double touch-up runs HandleDoubleTouchUp, which sends one press to the
            // meter-expanded switch.
            this.deriveIfDoubleTouchUpFromTouchUp.ActionToPerformOnDoubleTouchUp = this.HandleDoubleTouchUp;
        }

        /// <summary>
        /// Create ControlViewModel and attach 
        /// </summary>
        /// <param name="assignerScope">Assigner scope</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The extended scope is disposed when the block ends, after the controls are built.
            using (var currentPage = assignerScope.Extend(string.Empty))
            {
                // The scope is indexed by ChannelBarNumber. The bank number plays no part, so two
                // bars with the same number bind the same names.
                currentPage.Regularity = AssignerRegularity.Collection;
                currentPage.Regular = this.ChannelBarNumber;
                // Keys are the child view models and values are their assigner names. A view model
                // listed twice throws ArgumentException from the dictionary initializer.
                // GlobalStripControls.SelectSwitch is the only dotted name.
                currentPage.BuildAssignerControls(
                        new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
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
                                { this.OverviewChannelColor, "OverviewChannelColor" },
                            });
            }
        }

        /// <summary>
        /// Adds the channel bar to the Overview Screen Controls Link Mode Value Changed listeners
        /// </summary>
        public void AddLinkModeListener()
        {
            // Reads the DataContext of the application's main window, not this bar's. With no main
            // window, or another DataContext type, nothing is subscribed and no error is raised.
            FunctionScopeOutlineAttribute vm = Application.Current.MainWindow?.DataContext as FunctionScopeOutlineAttribute;

            if (vm != null)
            {
                // Each call adds one more handler, so calls must pair one-to-one with
                // RemoveLinkModeListener.
                vm.OverviewScreenControlsLinkMode.ValueChanged += this.MySelectionManagerLinkModeValueChanged;
            }
        }

        /// <summary>
        /// Removes the channel bar from the Overview Screen Controls Link Mode Value Changed listeners
        /// </summary>
        public void RemoveLinkModeListener()
        {
            // Detaches only from the view model that is current now, so add and remove must see
            // the same main window DataContext.
            FunctionScopeOutlineAttribute vm = Application.Current.MainWindow?.DataContext as FunctionScopeOutlineAttribute;
            if (vm != null)
            {
                // Removing a handler that was never added has no effect.
                vm.OverviewScreenControlsLinkMode.ValueChanged -= this.MySelectionManagerLinkModeValueChanged;
            }
        }

        /// <summary>
        /// MySelectionManager's LinkMode ValueChanged function
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void MySelectionManagerLinkModeValueChanged(object sender, System.EventArgs e)
        {
            // Ignores the event arguments and copies the current value, so only the latest mode
            // counts.
            FunctionScopeOutlineAttribute vm = Application.Current.MainWindow?.DataContext as FunctionScopeOutlineAttribute;
            if (vm != null)
            {
                this.PathLinkMode = vm.OverviewScreenControlsLinkMode.Value;
            }
        }

        /// <summary> Executes the loaded command. </summary>
        /// <param name="parameter">command parameter</param>
        private void OnLoaded(object parameter)
        {
            // Paired with OnUnloaded, so each load adds exactly one handler.
            this.AddLinkModeListener();
        }

        /// <summary> Executes the unloaded command. </summary>
        /// <param name="parameter">command parameter</param>
        private void OnUnloaded(object parameter)
        {
            this.RemoveLinkModeListener();
        }

        /// <summary> Send a toggle command to the FP LED group. </summary>
        private void HandleDoubleTouchUp()
        {
            // Only the meter-expanded switch receives this press.
            this.OverviewMeterExpanded.SendPress();
        }
    }
}
