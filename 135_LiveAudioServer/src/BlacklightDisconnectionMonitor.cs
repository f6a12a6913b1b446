/*
 * Posts a long-lived warning to the status bar whenever a Blacklight-type device reports a status
 * change, naming the port and its configured mode. Initialise wires three handlers that share two
 * pieces of state under syncRoot. Model changes refresh xLightPortsAvailable, which gates ports
 * above regular 1. Controller initialisation creates one assigner control per BlacklightCard
 * regular, whose display changes record that port's mode in portModes. Device status events then
 * read both values to build the message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal static class BlacklightDisconnectionMonitor
    {
        /// <summary>
        /// Starts false, so until a defined model is reported only regulars 0 and 1 produce
        /// messages.
        /// </summary>
        private static bool xLightPortsAvailable = false;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BlacklightDeviceDisconnectionMonitor", SourceLevels.Information);
        
        /// <summary>
        /// Holds one entry for every BlacklightCard regular, so status lookups only ever update
        /// existing keys. Each entry stays at the enum's default value until its display control
        /// reports.
        /// </summary>
        private static readonly Dictionary<int, BlacklightPortMode> portModes =
            AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightCard).ToDictionary(regular => regular, regular => default(BlacklightPortMode));

        /// <summary>
        /// Guards xLightPortsAvailable and portModes, which the model, display and status handlers
        /// all touch.
        /// </summary>
        private static readonly object syncRoot = new object();

        public static void Initialise()
        {
            Singleton<SystemModel>.Instance.ModelChanged += OnModelChanged;
            GlobalBlacklightController.FinishGlobalBlacklightControllerInit += OnFinishGlobalBlacklightControllerInit;
            AudioEngine.Instance.BlacklightStatusPushHandler.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
        }

        private static void OnModelChanged(object sender, EventArgs e)
        {
            lock (syncRoot)
            {
                Model model = Singleton<SystemModel>.Instance.CurrentModel;
                // An undefined model leaves the previous availability value in place rather than
                // resetting it.
                if (model == Model.Undefined)
                {
                    return;
                }

                xLightPortsAvailable = Singleton<SystemCapabilitiesManager>.Instance.GetLiveIoAvailability(model).GetAvailability(AssignerRegularity.BlacklightCard, 2);
            }
        }

        private static void OnFinishGlobalBlacklightControllerInit(object sender, EventArgs e)
        {
            // Detaches on first run, so the per-regular controls are created only once even if the
            // event is raised again.
            GlobalBlacklightController.FinishGlobalBlacklightControllerInit -= OnFinishGlobalBlacklightControllerInit;

            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightCard))
            {
                // Each handler carries its own regular, so a control's display change updates only
                // its own port's entry.
                var handler = new PortModeDisplayHandler { Regular = i };
                var assigner = new AutoEventAssignerControl(@"ConfiguredBlacklightPortMode", AssignerRegularity.BlacklightCard, handler.Regular, 0);
                assigner.DisplayChanged += handler.OnDisplayChanged;
                // Binds the control to the function with the same name, regularity and regular,
                // with both ends at the Monitor location.
                Assigner.TheAssigner.AssignById(assigner.Id, AssignerControlLocation.Monitor, new FunctionId(@"ConfiguredBlacklightPortMode", AssignerRegularity.BlacklightCard, handler.Regular, 0), AssignerFunctionLocation.Monitor);
            }
        }

        private static void OnPortModeDisplayChanged(ValueEventArgs args, int regular)
        {
            // Args of any other type are only logged as a warning, and the stored mode stays
            // unchanged.
            var argsWithPortMode = args as EnumValueEventArgs<BlacklightPortMode>;

            if (argsWithPortMode != null)
            {
                lock (syncRoot)
                {
                    portModes[regular] = argsWithPortMode.EnumValue;
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                  $"BlacklightPortModeDisplayChangedEventHandler expected args of type EnumValueEventArgs<BlacklightPortMode>, instead received {args.GetType()}.");
            }
        }

        private static void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs statusEventArgs)
        {
            PriroraAssert.Assert(statusEventArgs != null, "blacklightDeviceStatusEventArgs is null.");
            PriroraAssert.Assert(statusEventArgs.BlacklightDeviceStatus != null, "blacklightDeviceStatusEventArgs.BlacklightDeviceStatus is null.");
            BlacklightDeviceStatus deviceStatus = statusEventArgs.BlacklightDeviceStatus;

            // Status events from other device types are ignored.
            if (deviceStatus.DeviceType != BlacklightDeviceType.Blacklight)
            {
                return;
            }

            int regular = AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightCard, deviceStatus.BlacklightPortIndex);

            string portMode;
            lock (syncRoot)
            {
                // Regulars above 1 are reported only when the model's capabilities set
                // xLightPortsAvailable.
                if (regular > 1 && !xLightPortsAvailable)
                {
                    return;
                }

                // The label is read inside the lock, but the status bar call happens after the
                // lock is released. For example, regular 2 in XLight mode gives "X-Light Port 2
                // <rank> connection lost.", and any other mode gives "BLII".
                portMode = portModes[regular] == BlacklightPortMode.XLight ? @"X-Light" : @"BLII";
            }
            StatusBar.SendMessage(new WarningMsgEventArgs(
                string.Format("{0} Port {1} {2} connection lost.", portMode, regular, deviceStatus.DspCoreRedundancyRank),MsgAssignerArgs.StatusMessageDuration.Long,new Guid()));
        }

        private sealed class PortModeDisplayHandler
        {
            public int Regular;

            public void OnDisplayChanged(object sender, ValueEventArgs args)
            {
                BlacklightDisconnectionMonitor.OnPortModeDisplayChanged(args, this.Regular);
            }
        }
    }
}
