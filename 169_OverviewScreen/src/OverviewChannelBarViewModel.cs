/*
 * Builds the view model behind one bar on the overview screen and binds its child controls to the
 * assigner by name. The constructor creates 22 child control view models, adds them as children,
 * and wires up the load and unload commands and the double-tap helper. The view must then call
 * LoadInScope, which registers every child under this bar's number. While the bar is loaded it
 * follows the project configuration's overview link mode. Subscribing happens on load and
 * unsubscribing on unload, so PathLinkMode is kept current only between those two commands.
 */
using System;
using System.Windows.Input;

using PRIRORA.Severity;
using PRIRORA.GUIUtils;
using PRIRORA.ViewModel.Channel;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

using AttachedCommandBehavior;


namespace OverviewScreen
{
    /// <summary>
    /// Provides a ViewModel representing the UI of an Overview Channel Bar
    /// </summary>
    public class OverviewChannelBarViewModel : ContainerViewModel, ILoadsInAssignerScope
    {

        #region Readonly Context fields assigned on construction

        /// <summary>
        /// Passed to the assigner as the Regular value in LoadInScope, so it picks which bar's
        /// controls the children bind to.
        /// </summary>
        private readonly int channelBarNumber;
        /// <summary>
        /// Only stored and exposed through BankNumber; no shown logic reads it.
        /// </summary>
        private readonly int bankNumber;

        #endregion

        #region NonReadonly Context fields assigned externally 

        /// <summary>
        /// This is updated only while the bar is loaded and subscribed. The current link mode is
        /// read when the handler is attached.
        /// </summary>
        private PathLinkMode pathLinkMode;

        #endregion

        #region Constant fields

        /// <summary>
        /// One trace source shared by every bar; the constructor hands it to the double-tap helper.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(OverviewChannelBarViewModel));

        #endregion
        
        #region Event handlers

        /// <summary>
        /// Built in the constructor so that a double touch-up calls ToggleMeterExpanded; the view
        /// reaches it through DeriveIfDoubleTouchUpFromTouchUp.
        /// </summary>
        private readonly DeriveIfDoubleTouchUpFromTouchUp deriveIfDoubleTouchUpFromTouchUp;

        #endregion

        #region Assigner fields

        /// <summary>
        /// Each of these 22 fields is created in the constructor, added as a child, and registered
        /// in LoadInScope under its property name. A new control must be added in all three places,
        /// or it will not be bound.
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

        #endregion

        #region Commands

        /// <summary>
        /// Both commands are exposed for the view to run when its element loads and unloads; they
        /// pair AttachLinkModeHandler with DetachLinkModeHandler.
        /// </summary>
        private readonly ICommand loadedCommand;
        private readonly ICommand unloadedCommand;

        #endregion

        #region Constructors

        public OverviewChannelBarViewModel(int channelBarNumber, int bankNumber)
        {
            this.channelBarNumber = channelBarNumber;
            this.bankNumber = bankNumber;

            // The fields are assigned inside the array initializer, so each readonly field and the
            // child list hold the same instance. The signal meter is the only one given a display
            // limit, at 6 bars.
            AddChildren(new ViewModel[]
            {
                this.overviewBarVisibility = new LedAssignerControlViewModel(),
                this.overviewSignalMeter = new MeterViewModel {MaxDisplayBars = 6},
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
                this.overviewChannelColor = new LedAssignerControlViewModel(),
            });

            this.loadedCommand = new AttachedCommandBehavior.SimpleCommand {ExecuteDelegate = this.OnLoaded};
            this.unloadedCommand = new AttachedCommandBehavior.SimpleCommand { ExecuteDelegate = this.OnUnloaded };

            // A double touch-up sends a press to the meter-expanded switch, so the view needs no
            // code of its own to toggle it.
            this.deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(OverviewChannelBarViewModel.Trace)
            {
                ActionToPerformOnDoubleTouchUp = this.ToggleMeterExpanded
            };
        }

        #endregion

        #region Control Context
        public int ChannelBarNumber => this.channelBarNumber;
        public int BankNumber => this.bankNumber;

        /// <summary>
        /// Written by AttachLinkModeHandler and LinkMode_ValueChanged, and also settable from
        /// outside; it is not refreshed while the bar is unloaded.
        /// </summary>
        public PathLinkMode PathLinkMode
        {
            get { return this.pathLinkMode; }
            set { this.pathLinkMode = value; }
        }
        #endregion

        #region View properties
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp => this.deriveIfDoubleTouchUpFromTouchUp ;
        #endregion

        #region Assigner ViewModel properties
        public LedAssignerControlViewModel OverviewBarVisibility => this.overviewBarVisibility;
        public MeterViewModel OverviewSignalMeter => this.overviewSignalMeter;
        public LedAssignerControlViewModel OverviewPhantomLed => this.overviewPhantomLed;
        public LedAssignerControlViewModel OverviewPhaseLed => this.overviewPhaseLed;
        public LedAssignerControlViewModel OverviewPhantomLedTB => this.overviewPhantomLedTB;
        public LedAssignerControlViewModel OverviewPhaseLedTB => this.overviewPhaseLedTB;
        public MeterViewModel OverviewGateMeter => this.overviewGateMeter;
        public LedSwitchAssignerControlViewModel OverviewInsert1 => this.overviewInsert1;
        public LedSwitchAssignerControlViewModel OverviewInsert2 => this.overviewInsert2;
        public LedSwitchAssignerControlViewModel OverviewSolo => this.overviewSolo;
        public LedSwitchAssignerControlViewModel OverviewMute => this.overviewMute;
        public RealAssignerControlViewModel OverviewFader => this.overviewFader;
        public MeterViewModel OverviewCompressorMeter => this.overviewCompressorMeter;
        public LabelDisplayViewModel OverviewChannelShortName => this.overviewChannelShortName;
        public LedAssignerControlViewModel OverviewGateMeterIn => this.overviewGateMeterIn;
        public LedAssignerControlViewModel OverviewDualLeds => this.overviewDualLeds;
        public LedSwitchAssignerControlViewModel OverviewMeterExpanded => this.overviewMeterExpanded;
        public LedSwitchAssignerControlViewModel OverviewBarSelect => this.overviewBarSelect;
        public LedAssignerControlViewModel DSPDeallocated => this.dspDeallocated;
        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch => this.globalStripControlsSelectSwitch;
        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect => this.overviewBarRecallProtect;
        public LedAssignerControlViewModel OverviewChannelColor => this.overviewChannelColor;
        #endregion

        #region Loading
        public ICommand LoadedCommand => this.loadedCommand;

        public ICommand UnloadedCommand => this.unloadedCommand;

        /// <summary>
        /// Must run before the child controls show live state, because it binds each of them to
        /// assigner data.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The using block disposes the extended scope once all controls are built, so the
            // Regular settings apply only to this bar's registrations.
            using (var scope = assignerScope.Extend(""))
            {
                scope.Regularity = AssignerRegularity.Regular;
                // Tags each control registered below with this bar's number. For example, bar 3's
                // mute binds as the regular instance 3 of OverviewMute.
                scope.Regular = this.ChannelBarNumber;

                // Every key is the property name, except the global strip select switch, which is
                // registered under the fixed name "GlobalStripControls.SelectSwitch".
                scope.BuildAssignerControls(new()
                {
                    { this.OverviewBarVisibility, nameof(this.OverviewBarVisibility)},
                    { this.OverviewSignalMeter, nameof(this.OverviewSignalMeter)},
                    { this.OverviewPhantomLed, nameof(this.OverviewPhantomLed)},
                    { this.OverviewPhaseLed, nameof(this.OverviewPhaseLed)},
                    { this.OverviewPhantomLedTB, nameof(this.OverviewPhantomLedTB)},
                    { this.OverviewPhaseLedTB, nameof(this.OverviewPhaseLedTB)},
                    { this.OverviewGateMeter, nameof(this.OverviewGateMeter)},
                    { this.OverviewInsert1, nameof(this.OverviewInsert1)},
                    { this.OverviewInsert2, nameof(this.OverviewInsert2)},
                    { this.OverviewSolo, nameof(this.OverviewSolo)},
                    { this.OverviewMute, nameof(this.OverviewMute)},
                    { this.OverviewFader, nameof(this.OverviewFader)},
                    { this.OverviewCompressorMeter, nameof(this.OverviewCompressorMeter)},
                    { this.OverviewChannelShortName, nameof(this.OverviewChannelShortName)},
                    { this.OverviewGateMeterIn, nameof(this.OverviewGateMeterIn)},
                    { this.OverviewDualLeds, nameof(this.OverviewDualLeds)},
                    { this.OverviewMeterExpanded, nameof(this.OverviewMeterExpanded)},
                    { this.OverviewBarSelect, nameof(this.OverviewBarSelect)},
                    { this.DSPDeallocated, nameof(this.DSPDeallocated)},
                    { this.GlobalStripControlsSelectSwitch, "GlobalStripControls.SelectSwitch"},
                    { this.OverviewBarRecallProtect, nameof(this.OverviewBarRecallProtect)},
                    { this.OverviewChannelColor, nameof(this.OverviewChannelColor)},
                });
            }
        }

        /// <summary>
        /// Does nothing when the main window is missing or its DataContext is not a
        /// ConditionProviderMethodTree; PathLinkMode then keeps its previous value.
        /// </summary>
        public void AttachLinkModeHandler()
        {
            if(System.Windows.Application.Current.MainWindow?.DataContext is ConditionProviderMethodTree projectConfig)
            {
                // The handler is subscribed before the value is read. A change after this point
                // reaches the handler, and the line below picks up whatever is current now. Each
                // call adds one more subscription.
                projectConfig.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
                PathLinkMode = projectConfig.OverviewScreenControlsLinkMode.Value;
            }
        }

        /// <summary>
        /// Looks up the configuration again through the main window rather than keeping a
        /// reference, so it removes the handler only from the configuration that is current at
        /// unload.
        /// </summary>
        public void DetachLinkModeHandler()
        {
            if (System.Windows.Application.Current.MainWindow?.DataContext is ConditionProviderMethodTree projectConfig)
                projectConfig.OverviewScreenControlsLinkMode.ValueChanged -= LinkMode_ValueChanged;
        }

        /// <summary>
        /// Ignores sender and the event arguments and reads the value again from the main window's
        /// configuration.
        /// </summary>
        private void LinkMode_ValueChanged(object? sender, EventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow?.DataContext is ConditionProviderMethodTree projectConfig)
                PathLinkMode = projectConfig.OverviewScreenControlsLinkMode.Value;
        }

        private void OnLoaded(object parameter)
        {
            // Subscribing on load and unsubscribing on unload stops the shared config from holding
            // bars that are no longer shown. The current mode is read at attach time.
            this.AttachLinkModeHandler();
        }

        /// <summary>
        /// Runs when the view unloads; it is the counterpart to the subscription made in OnLoaded.
        /// </summary>
        private void OnUnloaded(object parameter)
        {
            this.DetachLinkModeHandler();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called only by the double-tap helper; it acts as a press on the meter-expanded switch,
        /// which the assigner side handles.
        /// </summary>
        private void ToggleMeterExpanded()
        {
            this.OverviewMeterExpanded.SendPress();
        }
        #endregion
    }
}
