/*
 * Tracks the connection state of each port regular and posts a status-bar warning when a connected
 * device goes away. JoinCommand must be called once: it reads from the current system model
 * whether the extended ports are available and subscribes to two events. When the global
 * controller finishes its initialisation, one control per regular is set up to record that port's
 * configured mode. Pushed device-status events then update the per-regular connection flags. The
 * recorded mode only picks the label in the warning text, and a lock guards the mode table because
 * it is written and read from different event handlers.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.StatusBarLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace LiveAudioServer
{
    /// <summary>
    /// Monitors for device disconnections.
    /// </summary>
    internal static class PackageInfoActivityQueue
    {
        #region Static Fields

        /// <summary>
        /// One entry per regular, filled in up front with the default mode so that lookups before
        /// the first display event still find a key.
        /// </summary>
        private static readonly Dictionary<int, BlacklightPortMode> portModes =
            AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard).ToDictionary(r => r, r => default(BlacklightPortMode));

        /// <summary>
        /// All regulars start as not connected, so a zero-version report before any connection
        /// produces no warning.
        /// </summary>
        private static readonly Dictionary<int, bool> portConnected =
            AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard).ToDictionary(r => r, r => false);

        /// <summary>
        /// Stays false unless JoinCommand finds a known system model, in which case ports above
        /// BlacklightPortB are ignored.
        /// </summary>
        private static bool extendedPortsAvailable;
        private static readonly TraceSource trace = new SeverityTraceSource(
            "BlacklightDeviceDisconnectionMonitor", SourceLevels.Information);
        private static readonly object portModesLock = new object();

        #endregion

        #region Public Methods

        public static void JoinCommand()
        {
            var systemModel = Singleton<SystemModel>.Instance.CurrentModel;
            // With an unknown model the assertion fails and extended ports stay unavailable, but
            // the event subscriptions below are still made.
            if (systemModel != Model.Unknown)
            {
                LiveIoAvailability liveIoAvailability = Singleton<SystemCapabilitiesManager>.Instance.
                    GetLiveIoAvailability(systemModel);

                extendedPortsAvailable = liveIoAvailability.GetAvailability(AssignerRegularity.PerBlacklightCard,
                    (int)BlacklightPortIndex.BlacklightPortC);
            }
            else
            {
                PriroraAssert.Fail("SystemModel unknown during initialisation of BlacklightDeviceDisconnectionMonitor.");
            }

            // Listeners should be in the global controller so that they will fire even if the port object is destroyed.
            GlobalBlacklightController.FinishGlobalBlacklightControllerInit += 
                GlobalBlacklightControllerFinishInitHandler;
            PRIRORA.AudioEngineLib.AudioEngine.Instance.BlacklightStatusPushHandler.BlacklightDeviceStatusChanged +=
                BlacklightDeviceStatusChangedHandler;
        }

        #endregion

        #region Private Methods

        private static void GlobalBlacklightControllerFinishInitHandler(object sender, EventArgs e)
        {
            // Unsubscribes first, so the per-regular controls are only created once even if the
            // event is raised again.
            GlobalBlacklightController.FinishGlobalBlacklightControllerInit -=
                GlobalBlacklightControllerFinishInitHandler;

            foreach (var r in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                Assigner assigner = Assigner.TheAssigner;

                // Each control's lambda captures its own reg, so every display change updates only
                // that regular's entry.
                int reg = r;
                AutoEventAssignerControl eventCtrl = new AutoEventAssignerControl(
                    "ConfiguredBlacklightPortMode",
                    AssignerRegularity.PerBlacklightCard,
                    reg,
                    0);

                eventCtrl.DisplayChanged +=
                    (s, eventArgs) => BlacklightPortModeDisplayChangedEventHandler(eventArgs, reg);

                // The control is assigned under an id built from the same function name,
                // regularity and regular as the control itself.
                assigner.AssignById(eventCtrl, new NetworkFunctionId("ConfiguredBlacklightPortMode",
                    AssignerRegularity.PerBlacklightCard, reg, 0, AssignerFunctionLocation.Here));
            }
        }

        private static void BlacklightPortModeDisplayChangedEventHandler(ValueEventArgs eventArgs, int reg)
        {
            var blacklightPortModeEventArgs = eventArgs as EnumValueEventArgs<BlacklightPortMode>;

            // Arguments of any other type leave the stored mode as it was and are only traced as a
            // warning.
            if (blacklightPortModeEventArgs != null)
            {
                lock (portModesLock)
                {
                    portModes[reg] = blacklightPortModeEventArgs.EnumValue;
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    $"BlacklightPortModeDisplayChangedEventHandler expected args of type EnumValueEventArgs" +
                    $"<BlacklightPortMode>, instead received {eventArgs.GetType()}.");
            }
        }

        private static void BlacklightDeviceStatusChangedHandler(object sender, BlacklightDeviceStatusEventArgs blacklightDeviceStatusEventArgs)
        {
            // The checks assert that the arguments are present, that the event source is a
            // defined, non-Unknown value and that a status object is attached.
            PriroraAssert.Assert(blacklightDeviceStatusEventArgs != null, "blacklightDeviceStatusEventArgs is null.");
            PriroraAssert.Assert(Enum.IsDefined(typeof(BlacklightDeviceStatusEventSource), blacklightDeviceStatusEventArgs.EventSource),
                $"eventSource {blacklightDeviceStatusEventArgs.EventSource} is not defined.");
            PriroraAssert.Assert(blacklightDeviceStatusEventArgs.EventSource != BlacklightDeviceStatusEventSource.Unknown,
                "eventSource is Unknown.");
            PriroraAssert.Assert(blacklightDeviceStatusEventArgs.BlacklightDeviceStatus != null,
                "blacklightDeviceStatusEventArgs.BlacklightDeviceStatus is null.");

            // This handler only deals with events initiated by the BLII drivers.
            if (blacklightDeviceStatusEventArgs.EventSource == BlacklightDeviceStatusEventSource.HcPushStatus)
            {
                var s = blacklightDeviceStatusEventArgs.BlacklightDeviceStatus;
                var nReg = AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, 
                    s.BlacklightPortIndex);
                // Regulars numbered above the BlacklightPortB index value are dropped when
                // extended ports are unavailable.
                if (nReg > (int) BlacklightPortIndex.BlacklightPortB && !PackageInfoActivityQueue.extendedPortsAvailable) return;

                // A LowerVer above zero counts as connected; zero or below counts as disconnected.
                if (s.LowerVer > 0)
                {
                    // Device connected.
                    portConnected[nReg] = true;
                }
                else
                {
                    // Warns only on a change from connected to disconnected, so repeated
                    // disconnect reports give a single message.
                    if (!portConnected[nReg]) return;

                    // Device disconnected.
                    portConnected[nReg] = false;

                    string port;
                    lock (portModesLock)
                    {
                        // The mode read under the lock only picks the label: XLightBridge gives
                        // "X-Light", and any other mode, including the default, gives "BLII".
                        port = portModes[nReg] == BlacklightPortMode.XLightBridge ? "X-Light" : "BLII";
                    }
                    StatusBar.SendMessage(new WarningMsgEventArgs($"{port} Port {nReg} connection lost.",
                        MsgAssignerArgs.StatusMessageDuration.Standard));
                }
            }
        }

        #endregion
    }
}
