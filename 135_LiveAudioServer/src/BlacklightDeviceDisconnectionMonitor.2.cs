/*
 * Posts a status-bar warning whenever a Blacklight II device loses its connection, labelling the
 * port as "X-Light" or "BLII" from that port's configured mode. Initialise subscribes three
 * handlers. Model changes refresh a capability flag, and the end of global Blacklight controller
 * set-up assigns one local control per Blacklight regular, which feeds that port's mode into a
 * dictionary. Device-status events read the flag and the dictionary to decide whether to report
 * and how to label the port. All of this shared state is read and written under one lock.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.SystemCapabilities;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;
    using static PRIRORA.NetworkTypes.AssignerRegularityHelper;

    /// <summary>
    /// Provides a static class which initialises blacklight port modes and reports route rejection due to incorrect Blacklight port
    /// mode.
    /// </summary>
    internal static class BlacklightDeviceDisconnectionMonitor
    {
        /// <summary>
        /// Stays false until the first model change with a defined model, so ports above 1 are not
        /// reported before then.
        /// </summary>
        private static         bool                xLightCapable;
        private static readonly SeverityTraceSource
                                                   traceSource = 
            new SeverityTraceSource("BlacklightDeviceDisconnectionMonitor", SourceLevels.Information);

        /// <summary>
        /// Has one entry for every Blacklight regular, each starting as Undefined, so a disconnect
        /// seen before any mode arrives is labelled "BLII".
        /// </summary>
        private static readonly Dictionary<int, BlacklightPortMode>
                                portModes =
                                    AllRegulars(AssignerRegularity.BlacklightRegular).ToDictionary(
                                        k => k, k => BlacklightPortMode.Undefined);

        /// <summary>
        /// Guards both xLightCapable and portModes, which separate event handlers write and read.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Each call adds another subscription to every event, so calling this twice would post
        /// every disconnect warning twice. LiveAudioServerConfigurator.Configure calls it once, as
        /// its final step.
        /// </summary>
        public static void Initialise()
        {
            Singleton<SystemModel>.Instance.ModelChanged += OnModelChanged;
            GlobalBlacklightController.FinishGlobalBlacklightControllerInit += OnGlobalBlacklightControllerInitFinished;
            AudioEngine.Instance.BlacklightStatusPushHandler.BlacklightDeviceStatusChanged +=
                OnBlacklightDeviceStatusChanged;
        }

        private static void OnModelChanged(object sender, EventArgs e)
        {
            ////Out sets a value indicating whether IO Ports with mode 'NA' appear in assigner. Suppresses BLII device disconnect messaging.
            lock (_locker)
            {
                Model currentModel = Singleton<SystemModel>.Instance.CurrentModel;

                // With an undefined model the previous value of xLightCapable is kept rather than
                // being reset.
                if (currentModel == Model.Undefined)
                    return;
                // Asks the capabilities manager for Blacklight-regularity availability on the
                // current model, passing the literal 2, and stores the result as the flag that
                // gates reporting for ports above 1.
                xLightCapable = Singleton<SystemCapabilitiesManager>.Instance.GetLiveIoAvailability(
                                                                         currentModel).GetAvailability(AssignerRegularity.BlacklightRegular,
                                                        2);
            }
        }

        private static void OnGlobalBlacklightControllerInitFinished(object sender, EventArgs e)
        {
            // Unsubscribes first, so the per-port controls are created and assigned only once even
            // if the event is raised again.
            GlobalBlacklightController.FinishGlobalBlacklightControllerInit -= OnGlobalBlacklightControllerInitFinished;

            foreach (int blLight in AllRegulars(AssignerRegularity.BlacklightRegular))
            {
                // Each control watches the ConfiguredBlacklightPortMode function for one
                // Blacklight regular, and AssignById then binds the control to the function with
                // the same name and numbers.
                var resultArea = new AutoEventAssignerControl("ConfiguredBlacklightPortMode",
                                                              AssignerRegularity.BlacklightRegular,
                                                              blLight,
                                                              0);
                // The handler is attached before AssignById runs, and the lambda captures this
                // iteration's blLight, so each control updates its own port's entry.
                resultArea.DisplayChanged += (displaySender, displayArgs) => OnBlacklightPortModeDisplayChanged(displayArgs, blLight);
                Assigner.TheAssigner.AssignById(resultArea.Id,
                                                AssignerControlLocation.Locally,
                                                new FunctionId(
                                                    "ConfiguredBlacklightPortMode",
                                                    AssignerRegularity.BlacklightRegular,
                                                    blLight,
                                                    0),
                                                AssignerFunctionLocation.Locally);
            }
        }

        private static void OnBlacklightPortModeDisplayChanged(ValueEventArgs args, int port)
        {
            // Any other argument type is only traced as a warning, and the stored mode for the
            // port is left unchanged.
            if (args is EnumValueEventArgs<BlacklightPortMode> blackLightPortModeEventArgs)
            {
                lock (_locker)
                {
                    BlacklightDeviceDisconnectionMonitor.portModes[port] = blackLightPortModeEventArgs.EnumValue;
                }
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning,
                                       0,
                                       $"BlacklightPortModeDisplayChangedEventHandler expected args of type EnumValueEventArgs<BlacklightPortMode>, instead received {args.GetType()}.");
            }
        }

        private static void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            // These asserts document the expected non-null arguments, and the dereferences below
            // rely on them.
            PriroraAssert.Assert(e != null, "blacklightDeviceStatusEventArgs is null.");
            PriroraAssert.Assert(e.BlacklightDeviceStatus != null, "blacklightDeviceStatusEventArgs.BlacklightDeviceStatus is null.");

            BlacklightDeviceStatus blacklightDeviceStatus = e.BlacklightDeviceStatus;

            // Only Blacklight II devices produce a warning, and every other device type is
            // ignored.
            if (blacklightDeviceStatus.DeviceType != BlacklightDeviceType.BlacklightIi)
                return;

            // Converts the device's port index into a Blacklight regular number, which is both the
            // dictionary key and the port number shown in the message.
            int portId = ToRegular(AssignerRegularity.BlacklightRegular,
                                   blacklightDeviceStatus.BlacklightPortIndex);

            string blacklightTypeDescription;

            // Ports 0 and 1 are always reported, but higher ports are reported only when
            // xLightCapable is true. For example, port 3 on a model without the capability returns
            // here silently.
            lock (_locker)
            {
                ////If not X-Light then only report X-Light capable systems.
                if (portId > 1 &&
                    !xLightCapable)
                    return;
                // Only FullDuplex gives "X-Light", and every other mode, including Undefined,
                // gives "BLII".
                blacklightTypeDescription = BlacklightDeviceDisconnectionMonitor.portModes[portId] == BlacklightPortMode.FullDuplex
                                                ? "X-Light"
                                                : "BLII";
            }

            // Sent after the lock is released, it reads, for example, "X-Light Port 3 <redundancy
            // rank> connection lost."
            StatusBar.SendMessage(new WarningMsgEventArgs($"{blacklightTypeDescription} Port {portId} {blacklightDeviceStatus.DspCoreRedundancyRank} connection lost."));
        }
    }
}
