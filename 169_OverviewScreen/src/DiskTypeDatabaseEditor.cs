/*
 * Builds the view model for one channel bar of the overview screen and binds it to the assigner
 * system. The constructor creates every child control view model, stores it in a read-only field
 * and registers it as a child in a single step, then wires the loaded and unloaded commands and a
 * double-touch-up detector. LoadInScope later binds each of those same children to an assigner
 * control name, indexed by the bar number. While the view is loaded, PathLinkMode mirrors the main
 * window's overview link mode through a ValueChanged subscription that is added on load and
 * removed on unload.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;
using AttachedCommandBehavior;
using PRIRORA.GUIUtils;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
    /// <summary>
    /// Implementing ILoadsInAssignerScope lets the assigner loading code call LoadInScope to bind
    /// this bar's controls.
    /// </summary>
    public class DiskTypeDatabaseEditor : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Fixed at construction; LoadInScope uses it as the regular index, so the same control
        /// names resolve to a different bar for each instance.
        /// </summary>
        private readonly int channelBarNumber;
        /// <summary>
        /// Stored and exposed only; the binding in LoadInScope does not use it.
        /// </summary>
        private readonly int bankNumber;
        /// <summary>
        /// Keeps its default value until cancelLengthAndtimerHandle finds a
        /// ProcessProviderDatabaseEditor as the main window's data context.
        /// </summary>
        private PathLinkMode pathLinkMode;
        private readonly PRIRORA.GUIUtils.DeriveIfDoubleTouchUpFromTouchUp deriveIfDoubleTouchUpFromTouchUp;
        /// <summary>
        /// Each control field is assigned once, inside the AddChildren call. The instance
        /// registered as a child is therefore the same one bound in LoadInScope.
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
        /// Both commands ignore their parameter and forward to the subscribe and unsubscribe
        /// methods further down.
        /// </summary>
        private readonly System.Windows.Input.ICommand loadedCommand;
        private readonly System.Windows.Input.ICommand unloadedCommand;
        
		/// <summary>
		/// Static, so one trace source serves every bar; the constructor hands it to the
		/// double-touch-up detector.
		/// </summary>
		private static readonly SeverityTraceSource log = new SeverityTraceSource("OverviewChannelBarViewModel");
        
        public DiskTypeDatabaseEditor(int channelBarNumber, int bankNumber)
        {
            this.channelBarNumber = channelBarNumber;
            this.bankNumber = bankNumber;
            // Assigning the fields inside the array initializer registers each child in the same
            // expression that stores it, so the field and the child list cannot drift apart. Only
            // the signal meter changes a default, limiting its display to 6 bars.
            this.AddChildren(new ViewModel[]
            {
                overviewBarVisibility = new LedAssignerControlViewModel(),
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
            });
            this.loadedCommand = new SimpleCommand
            {
                ExecuteDelegate = new System.Action<object>(OnLoaded)
            };
            this.unloadedCommand = new SimpleCommand
            {
                ExecuteDelegate = new System.Action<object>(OnUnloaded)
            };
            // The detector receives the log for tracing and calls OnDoubleTouchUp when it
            // recognises a double touch-up.
            this.deriveIfDoubleTouchUpFromTouchUp = new PRIRORA.GUIUtils.DeriveIfDoubleTouchUpFromTouchUp(log)
            {
                ActionToPerformOnDoubleTouchUp = new System.Action(OnDoubleTouchUp)
            };
        }        

        public int ChannelBarNumber
        {
            get { return channelBarNumber; }
        }

        public int BankNumber
        {
            get { return bankNumber; }
        }

        /// <summary>
        /// Written by cancelLengthAndtimerHandle and LinkMode_ValueChanged from the main window's
        /// link mode; the setter only stores the value.
        /// </summary>
        public PathLinkMode PathLinkMode
        {
            get { return pathLinkMode; }
            set { this.pathLinkMode = value; }
        }

        /// <summary>
        /// Exposed so the view can feed touch-up events into the detector.
        /// </summary>
        public PRIRORA.GUIUtils.DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get { return deriveIfDoubleTouchUpFromTouchUp; }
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

        public System.Windows.Input.ICommand LoadedCommand
        {
            get { return loadedCommand; }
        }

        public System.Windows.Input.ICommand UnloadedCommand
        {
            get { return unloadedCommand; }
        }
        
        /// <summary>
        /// The extended scope is disposed at the end of the using block. SemiDynamic regularity
        /// with Regular set to ChannelBarNumber means every name below is bound for this bar's
        /// index. For example, bar 3 binds "OverviewMute" as the mute control of bar 3.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var scope = assignerScope.Extend(""))
            {
                scope.Regularity = AssignerRegularity.SemiDynamic;
                scope.Regular = this.ChannelBarNumber;
                // Keys are the child view models and values are their assigner names. Every child
                // created in the constructor appears here exactly once. One name,
                // "GlobalStripControls.SelectSwitch", does not match its property name.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    {this.OverviewBarVisibility, "OverviewBarVisibility"},
                    {this.OverviewSignalMeter, "OverviewSignalMeter"},
                    {this.OverviewPhantomLed, "OverviewPhantomLed"},
                    {this.OverviewPhaseLed, "OverviewPhaseLed"},
                    {this.OverviewPhantomLedTB, "OverviewPhantomLedTB"},
                    {this.OverviewPhaseLedTB, "OverviewPhaseLedTB"},
                    {this.OverviewGateMeter, "OverviewGateMeter"},
                    {this.OverviewInsert1, "OverviewInsert1"},
                    {this.OverviewInsert2, "OverviewInsert2"},
                    {this.OverviewSolo, "OverviewSolo"},
                    {this.OverviewMute, "OverviewMute"},
                    {this.OverviewFader, "OverviewFader"},
                    {this.OverviewCompressorMeter, "OverviewCompressorMeter"},
                    {this.OverviewChannelShortName, "OverviewChannelShortName"},
                    {this.OverviewGateMeterIn, "OverviewGateMeterIn"},
                    {this.OverviewDualLeds, "OverviewDualLeds"},
                    {this.OverviewMeterExpanded, "OverviewMeterExpanded"},
                    {this.OverviewBarSelect, "OverviewBarSelect"},
                    {this.DSPDeallocated, "DSPDeallocated"},
                    {this.GlobalStripControlsSelectSwitch, "GlobalStripControls.SelectSwitch"},
                    {this.OverviewBarRecallProtect, "OverviewBarRecallProtect"},
                    {this.OverviewChannelColor, "OverviewChannelColor"},
                });
            }
        }

        
        /// <summary>
        /// Runs through LoadedCommand. It subscribes to the main window's link mode and copies the
        /// current value at once, so PathLinkMode is correct before the first change. If the main
        /// window is null or its data context is another type, nothing happens. Each call adds one
        /// more handler, so it must be paired with AllocateActivityAndExtractControl through the
        /// unloaded command.
        /// </summary>
        public void cancelLengthAndtimerHandle()
        {
            ProcessProviderDatabaseEditor viewModel;
            if ((viewModel = System.Windows.Application.Current.MainWindow?.DataContext as ProcessProviderDatabaseEditor) != null)
            {
                viewModel.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
                this.PathLinkMode = viewModel.OverviewScreenControlsLinkMode.Value;
            }
        }
        
        /// <summary>
        /// Runs through UnloadedCommand and removes the handler added on load. It looks up the main
        /// window's current data context rather than a stored reference.
        /// </summary>
        public void AllocateActivityAndExtractControl()
        {
            ProcessProviderDatabaseEditor viewModel;
            if ((viewModel = System.Windows.Application.Current.MainWindow?.DataContext as ProcessProviderDatabaseEditor) != null)
            {
                viewModel.OverviewScreenControlsLinkMode.ValueChanged -= LinkMode_ValueChanged;
            }
        }

        /// <summary>
        /// Reads the value back from the main window's data context instead of from sender, so it
        /// uses the same source and type check as the subscribe method.
        /// </summary>
        private void LinkMode_ValueChanged(object sender, System.EventArgs e)
        {
            ProcessProviderDatabaseEditor viewModel;
            if ((viewModel = System.Windows.Application.Current.MainWindow?.DataContext as ProcessProviderDatabaseEditor) != null)
            {
                this.PathLinkMode = viewModel.OverviewScreenControlsLinkMode.Value;
            }
        }

        private void OnLoaded(object parameter)
        {
            cancelLengthAndtimerHandle();
        }

        private void OnUnloaded(object parameter)
        {
            AllocateActivityAndExtractControl();
        }

        /// <summary>
        /// A double touch-up acts like pressing the meter-expanded switch, reusing that control's
        /// normal press path.
        /// </summary>
        private void OnDoubleTouchUp()
        {
            this.OverviewMeterExpanded.SendPress();
        }
    }
}
