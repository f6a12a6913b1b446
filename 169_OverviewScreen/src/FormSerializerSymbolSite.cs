/*
 * View model for one overview channel bar, holding child control view models for LEDs, switches,
 * meters, a fader and a label. The constructor creates and registers the children. LoadInScope
 * then binds each child to an assigner name, indexed by ChannelBarNumber. The Loaded and Unloaded
 * commands add and remove a handler on the main window's OverviewScreenControlsLinkMode. While
 * subscribed, that handler copies the link mode into PathLinkMode. A double touch-up on the bar
 * sends a press to OverviewMeterExpanded.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using AttachedCommandBehavior;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using PRIRORA.NetworkTypes.Utils;
using PRIRORA.UtilsLib;
using PRIRORA.GUIUtils;

namespace OverviewScreen
{
    public class FormSerializerSymbolSite : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Used as the Regular index in LoadInScope, so each bar binds to its own instance of every
        /// assigner name.
        /// </summary>
        public int ChannelBarNumber { get; }

        public int BankNumber { get; }

        #region Bindable Properties

        /// <summary>
        /// Written by OnLinkModeChanged while loaded. OnLoaded does not read the current mode, so
        /// this keeps its prior value until the first change event after load.
        /// </summary>
        public PathLinkMode PathLinkMode { get; set; }

        /// <summary>
        /// Passed to DeriveIfDoubleTouchUpFromTouchUp in the constructor.
        /// </summary>
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("OverviewChannelBarViewModel");

        /// <summary>
        /// Set up in the constructor to run ToggleMeterExpanded on a double touch-up.
        /// </summary>
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp { get; }

        public LedAssignerControlViewModel OverviewBarVisibility { get; }

        public MeterViewModel OverviewSignalMeter { get; }

        public LedAssignerControlViewModel OverviewPhantomLed { get; }

        public LedAssignerControlViewModel OverviewPhaseLed { get; }

        public LedAssignerControlViewModel OverviewPhantomLedTB { get; }

        public LedAssignerControlViewModel OverviewPhaseLedTB { get; }

        public MeterViewModel OverviewGateMeter { get; }

        public LedSwitchAssignerControlViewModel OverviewInsert1 { get; }
        
        public LedSwitchAssignerControlViewModel OverviewInsert2 { get; }

        public LedSwitchAssignerControlViewModel OverviewSolo { get; }

        public LedSwitchAssignerControlViewModel OverviewMute { get; }

        public RealAssignerControlViewModel OverviewFader { get; }

        public MeterViewModel OverviewCompressorMeter { get; }

        public LabelDisplayViewModel OverviewChannelShortName { get; }

        public LedAssignerControlViewModel OverviewGateMeterIn { get; }

        public LedAssignerControlViewModel OverviewDualLeds { get; }

        public LedSwitchAssignerControlViewModel OverviewMeterExpanded { get; }

        public LedSwitchAssignerControlViewModel OverviewBarSelect { get; }

        public LedAssignerControlViewModel DSPDeallocated { get; }

        /// <summary>
        /// Unlike the other children, its assigner name in LoadInScope is
        /// "GlobalStripControls.SelectSwitch" rather than its property name.
        /// </summary>
        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch { get; }

        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect { get; }

        public LedAssignerControlViewModel OverviewChannelColor { get; }

        #endregion //Bindable Properties

        #region Constructor

        /// <summary>
        /// All child properties are get-only, so they can only be assigned here.
        /// </summary>
        public FormSerializerSymbolSite(int channelBarNumber, int bankNumber)
        {
            ChannelBarNumber = channelBarNumber;
            BankNumber = bankNumber;

            // Each assignment inside the argument list both sets the property and passes the new
            // instance to AddChildren. The signal meter alone is limited to 6 display bars.
            AddChildren(
                OverviewBarVisibility = new LedAssignerControlViewModel(),
                OverviewSignalMeter = new MeterViewModel() { MaxDisplayBars = 6 },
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
            );

            // Both commands ignore their parameter and only forward to OnLoaded and OnUnloaded.
            LoadedCommand = new SimpleCommand { ExecuteDelegate = ExecuteLoaded };
            UnloadedCommand = new SimpleCommand { ExecuteDelegate = ExecuteUnloaded };

            DeriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(trace)
            {
                ActionToPerformOnDoubleTouchUp = ToggleMeterExpanded // MeterExpanded funktion
            };
        }

        #endregion //Constructor

        #region Assigners

        /// <summary>
        /// Regularity and Regular are set on the extended scope, not on assignerScope itself, and
        /// the using block disposes that scope once the controls are built.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var extendedScope = assignerScope.Extend(""))
            {
                extendedScope.Regularity = AssignerRegularity.Regular;
                extendedScope.Regular = ChannelBarNumber;

                // Only the controls listed here get an assigner name. Adding the same control
                // twice would make the dictionary initializer throw an ArgumentException on the
                // duplicate key.
                extendedScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { OverviewBarVisibility, "OverviewBarVisibility"},
                    { OverviewSignalMeter, "OverviewSignalMeter"},
                    { OverviewPhantomLed, "OverviewPhantomLed"},
                    { OverviewPhaseLed, "OverviewPhaseLed"},
                    { OverviewPhantomLedTB, "OverviewPhantomLedTB"},
                    { OverviewPhaseLedTB, "OverviewPhaseLedTB"},
                    { OverviewGateMeter, "OverviewGateMeter"},
                    { OverviewInsert1, "OverviewInsert1"},
                    { OverviewInsert2, "OverviewInsert2"},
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

        #endregion //Assigners

        #region Attached Commands

        public ICommand LoadedCommand { get; }

        /// <summary>
        /// Subscribes only when a main window exists and its DataContext is a ScreensViewModel;
        /// otherwise it does nothing and PathLinkMode is never updated.
        /// </summary>
        public void OnLoaded()
        {
            if (Application.Current.MainWindow?.DataContext is ScreensViewModel main)
            {
                main.OverviewScreenControlsLinkMode.ValueChanged += OnLinkModeChanged;
            }
        }

        /// <summary>
        /// The command parameter is not used.
        /// </summary>
        private void ExecuteLoaded(object parameter)
        {
            OnLoaded();
        }

        #endregion //Attached Commands

        #region Unload Commands

        public ICommand UnloadedCommand { get; }

        /// <summary>
        /// Each call removes one subscription. A second OnLoaded without an OnUnloaded in between
        /// adds the handler twice, and it then fires twice per change until removed twice.
        /// </summary>
        public void OnUnloaded()
        {
            if (Application.Current.MainWindow?.DataContext is ScreensViewModel main)
            {
                main.OverviewScreenControlsLinkMode.ValueChanged -= OnLinkModeChanged;
            }
        }

        private void ExecuteUnloaded(object parameter)
        {
            OnUnloaded();
        }

        #endregion //Unload Commands

        #region Screen Sync

        /// <summary>
        /// Reads the value from the main window's ScreensViewModel instead of from sender. If the
        /// DataContext is no longer a ScreensViewModel, PathLinkMode is left unchanged.
        /// </summary>
        private void OnLinkModeChanged(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow?.DataContext is ScreensViewModel main)
            {
                PathLinkMode = main.OverviewScreenControlsLinkMode.Value;
            }
        }

        #endregion //Screen Sync

        #region MeterExpanded Commands

        /// <summary>
        /// Keeps no expanded state of its own; it only sends a press to the OverviewMeterExpanded
        /// control.
        /// </summary>
        private void ToggleMeterExpanded()
        {
            OverviewMeterExpanded.SendPress();
        }

        #endregion //MeterExpanded Commands
    }
}
