/*
 * A view model for one channel strip on the overview screen, holding about twenty child controls
 * (LEDs, switches, meters, a fader and a label), each registered as a child in the constructor.
 * LoadInScope binds every child to a named assigner control within a scope whose Regular index is
 * the strip's channel bar number. Loading and unloading the view run commands that attach and
 * detach a handler on the main window view model's OverviewScreenControlsLinkMode, so PathLinkMode
 * follows that value only while the strip is loaded. A double touch-up, caught by a
 * DeriveIfDoubleTouchUpFromTouchUp, sends a press to the expanded-meter switch.
 */
using System;
using System.Collections.Generic;
using PRIRORA.GUICommon;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Specs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Severity;
using System.Windows;
using PRIRORA.GUIUtils.UserInterface;

namespace OverviewScreen
{
    public class ContextListDirectoryManager : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Static, so every strip shares it; its only use here is as the trace source handed to the
        /// double touch-up detector built in the constructor.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OverviewChannelBarViewModel");

        /// <summary>
        /// Both numbers are fixed at construction; ChannelBarNumber becomes the scope's Regular
        /// index in LoadInScope, while BankNumber is only exposed through its property here.
        /// </summary>
        readonly int channelBarNumber;
        readonly int bankNumber;

        public int ChannelBarNumber => channelBarNumber;
        public int BankNumber => bankNumber;
        /// <summary>
        /// Written by ReplaceConfigAndReplaceDomain when the strip loads and by
        /// LinkMode_ValueChanged afterwards, always copied from the main window view model's
        /// OverviewScreenControlsLinkMode.
        /// </summary>
        public PRIRORA.NetworkTypes.Enums.PathLinkMode PathLinkMode { get; set; }

        /// <summary>
        /// Built in the constructor with ToggleMeterExpanded as the action to run when it decides
        /// two touch-ups form a double touch-up.
        /// </summary>
        readonly DeriveIfDoubleTouchUpFromTouchUp deriveIfDoubleTouchUp;
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp => deriveIfDoubleTouchUp;
        readonly LedAssignerControlViewModel overviewBarVisibility;
        public LedAssignerControlViewModel OverviewBarVisibility => overviewBarVisibility;
        readonly MeterViewModel overviewSignalMeter;
        public MeterViewModel OverviewSignalMeter => overviewSignalMeter;

        readonly LedAssignerControlViewModel overviewPhantomLed;
        public LedAssignerControlViewModel OverviewPhantomLed => overviewPhantomLed;

        readonly LedAssignerControlViewModel overviewPhaseLed;

        public LedAssignerControlViewModel OverviewPhaseLed => overviewPhaseLed;

        readonly LedAssignerControlViewModel overviewPhantomLedTB;
        public LedAssignerControlViewModel OverviewPhantomLedTB => overviewPhantomLedTB;

        readonly LedAssignerControlViewModel overviewPhaseLedTB;
        public LedAssignerControlViewModel OverviewPhaseLedTB => overviewPhaseLedTB;

        readonly MeterViewModel overviewGateMeter;
        public MeterViewModel OverviewGateMeter => overviewGateMeter;

        readonly LedSwitchAssignerControlViewModel overviewInsert1;
        public LedSwitchAssignerControlViewModel OverviewInsert1 => overviewInsert1;

        readonly LedSwitchAssignerControlViewModel overviewInsert2;
        public LedSwitchAssignerControlViewModel OverviewInsert2 => overviewInsert2;

        readonly LedSwitchAssignerControlViewModel overviewSolo;
        public LedSwitchAssignerControlViewModel OverviewSolo => overviewSolo;

        readonly LedSwitchAssignerControlViewModel overviewMute;
        public LedSwitchAssignerControlViewModel OverviewMute => overviewMute;

        readonly RealAssignerControlViewModel overviewFader;
        public RealAssignerControlViewModel OverviewFader => overviewFader;

        readonly MeterViewModel overviewCompressorMeter;
        public MeterViewModel OverviewCompressorMeter => overviewCompressorMeter;

        readonly LabelDisplayViewModel overviewChannelShortName;
        public LabelDisplayViewModel OverviewChannelShortName => overviewChannelShortName;

        readonly LedAssignerControlViewModel overviewGateMeterIn;
        public LedAssignerControlViewModel OverviewGateMeterIn => overviewGateMeterIn;

        readonly LedAssignerControlViewModel overviewDualLeds;
        public LedAssignerControlViewModel OverviewDualLeds => overviewDualLeds;

        readonly LedSwitchAssignerControlViewModel overviewMeterExpanded;
        public LedSwitchAssignerControlViewModel OverviewMeterExpanded => overviewMeterExpanded;

        readonly LedSwitchAssignerControlViewModel overviewBarSelect;
        public LedSwitchAssignerControlViewModel OverviewBarSelect => overviewBarSelect;

        readonly LedAssignerControlViewModel dspDeallocated;
        public LedAssignerControlViewModel DSPDeallocated => dspDeallocated;

        readonly LedSwitchAssignerControlViewModel globalStripControlsSelectSwitch;
        public LedSwitchAssignerControlViewModel GlobalStripControlsSelectSwitch => globalStripControlsSelectSwitch;

        readonly LedSwitchAssignerControlViewModel overviewBarRecallProtect;
        public LedSwitchAssignerControlViewModel OverviewBarRecallProtect => overviewBarRecallProtect;

        readonly LedAssignerControlViewModel overviewChannelColor;
        public LedAssignerControlViewModel OverviewChannelColor => overviewChannelColor;

        /// <summary>
        /// Both commands run their handler with the execute parameter, which OnLoaded and
        /// OnUnloaded ignore.
        /// </summary>
        readonly System.Windows.Input.ICommand loadedCommand;

        public System.Windows.Input.ICommand LoadedCommand => loadedCommand;

        readonly System.Windows.Input.ICommand unloadedCommand;

        public System.Windows.Input.ICommand UnloadedCommand => unloadedCommand;

        /// <summary>
        /// Each readonly field is assigned inside the array initializer, so the field and the
        /// registered child are the same instance; LoadInScope later uses these same instances as
        /// keys when binding them to assigner controls.
        /// </summary>
        public ContextListDirectoryManager(int channelBarNumber, int bankNumber)
        {
            this.channelBarNumber = channelBarNumber;
            this.bankNumber = bankNumber;

            AddChildren(new ViewModel[]
            {
                
                overviewBarVisibility = new LedAssignerControlViewModel(),
                overviewSignalMeter = new MeterViewModel { MaxDisplayBars = 6},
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
                overviewChannelColor = new LedAssignerControlViewModel(),

            });

            this.loadedCommand = new AttachedCommandBehavior.SimpleCommand()
            {
                ExecuteDelegate = this.OnLoaded
            };
            this.unloadedCommand = new AttachedCommandBehavior.SimpleCommand()
            {
                ExecuteDelegate = this.OnUnloaded
            };

            // Double touch-ups are turned into ToggleMeterExpanded calls, so a double touch-up
            // acts like one press of the expanded-meter switch.
            this.deriveIfDoubleTouchUp = new DeriveIfDoubleTouchUpFromTouchUp(traceSource)
            {
                ActionToPerformOnDoubleTouchUp = this.ToggleMeterExpanded
            };
        }

       
        /// <summary>
        /// The extended scope is disposed when the using block ends, so the Channel regularity and
        /// the Regular value set on it apply to the controls built inside the block. For example,
        /// strip 3 builds "OverviewFader" and the other names with Regular set to 3.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            using (AssignerScope scope = assignerScope.Extend(""))
            {
                scope.Regularity = AssignerRegularity.Channel;
                scope.Regular = this.ChannelBarNumber;

                // The keys are the child view models, so each control may appear once; a duplicate
                // key would make the collection initializer throw ArgumentException. The strings
                // are the assigner control names, and only "GlobalStripControls.SelectSwitch"
                // lacks the Overview prefix.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { this.OverviewBarVisibility,"OverviewBarVisibility"},
                    { this.OverviewSignalMeter,"OverviewSignalMeter"},
                    { this.OverviewPhantomLed,"OverviewPhantomLed"},
                    { this.OverviewPhaseLed,"OverviewPhaseLed"},
                    { this.OverviewPhantomLedTB,"OverviewPhantomLedTB"},
                    { this.OverviewPhaseLedTB,"OverviewPhaseLedTB"},
                    { this.OverviewGateMeter,"OverviewGateMeter"},
                    { this.OverviewInsert1,"OverviewInsert1"},
                    { this.OverviewInsert2,"OverviewInsert2"},
                    { this.OverviewSolo,"OverviewSolo"},
                    { this.OverviewMute,"OverviewMute"},
                    { this.OverviewFader,"OverviewFader"},
                    { this.OverviewCompressorMeter,"OverviewCompressorMeter"},
                    { this.OverviewChannelShortName,"OverviewChannelShortName"},
                    { this.OverviewGateMeterIn,"OverviewGateMeterIn"},
                    { this.OverviewDualLeds,"OverviewDualLeds"},
                    { this.OverviewMeterExpanded,"OverviewMeterExpanded"},
                    { this.OverviewBarSelect,"OverviewBarSelect"},
                    { this.DSPDeallocated,"DSPDeallocated"},
                    { this.GlobalStripControlsSelectSwitch,"GlobalStripControls.SelectSwitch"},
                    { this.OverviewBarRecallProtect,"OverviewBarRecallProtect"},
                    { this.OverviewChannelColor,"OverviewChannelColor"},
                });
            }
        }

        /// <summary>
        /// Subscribes first and then copies the current value, so PathLinkMode is correct before
        /// any change event arrives. If there is no main window or its DataContext is another type,
        /// nothing happens and PathLinkMode keeps its old value. Calling this twice without an
        /// unload adds the handler twice, so each change would then run it twice.
        /// </summary>
        public void ReplaceConfigAndReplaceDomain()
        {
            if(Application.Current.MainWindow?.DataContext is DeploymentInvokerDirectoryManager vm)
            {
                vm.OverviewScreenControlsLinkMode.ValueChanged += this.LinkMode_ValueChanged;
                this.PathLinkMode = vm.OverviewScreenControlsLinkMode.Value;
            }
        }

        /// <summary>
        /// Removes the handler added on load; otherwise the view model's event would keep a
        /// reference to this strip and keep updating PathLinkMode after the view is gone. If the
        /// DataContext check fails, the handler stays attached.
        /// </summary>
        public void BatchBuildDirectoryAndReplaceDomain()
        {
            if (Application.Current.MainWindow?.DataContext is DeploymentInvokerDirectoryManager vm)
            { vm.OverviewScreenControlsLinkMode.ValueChanged -= this.LinkMode_ValueChanged; }
        }

        /// <summary>
        /// Ignores sender and arguments and reads the value again from the main window's
        /// DataContext.
        /// </summary>
        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            // PathLinkMode is read when the strip is loaded and again whenever this event
            // fires.
            if (Application.Current.MainWindow?.DataContext is DeploymentInvokerDirectoryManager vm)
            { this.PathLinkMode = vm.OverviewScreenControlsLinkMode.Value; }
        }

        /// <summary>
        /// Runs when the view's loaded command executes and starts following the link mode.
        /// </summary>
        private void OnLoaded(object parameter)
        {
            this.ReplaceConfigAndReplaceDomain();
        }

        /// <summary>
        /// Runs when the view's unloaded command executes and is the counterpart of OnLoaded.
        /// </summary>
        private void OnUnloaded(object parameter)
        {
            this.BatchBuildDirectoryAndReplaceDomain();
        }

        /// <summary>
        /// Sends a press to the switch rather than flipping a local flag, so the expanded state
        /// stays with the switch's assigner control.
        /// </summary>
        private void ToggleMeterExpanded()
        {
            this.OverviewMeterExpanded.SendPress();
        }
    }
}
