/*
 * Static front for the audio engine: Init forwards every setting to AudioEngine.Init, and
 * DspConnectionHandler starts the engine's reconnection threads once the project reports that
 * waiting for the console configuration has finished.
 */
namespace PRIRORA.AudioServer.AudioUtilsLib
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioEngineLib.Misc;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public class DspEngine
    {
        private static readonly SeverityTraceSource SeverityTraceSourceDsp = new SeverityTraceSource("DspEngine");

        public static void Init(bool connectToDsp, Model modelForInit, ISystemSampleRateProvider sampleRateProvider, string monitorFile, Dictionary<DspHardwareVariant, string> hwVarToAppFile,
                                string defaultMainDspPrimaryIpAddr = "", string defaultMainDspSecondaryIpAddr = "", string defaultBackupDspPrimaryIpAddr = "", string defaultBackupDspSecondaryIpAddr = "")
        {
            AudioEngine.Init(connectToDsp, modelForInit, sampleRateProvider, monitorFile, hwVarToAppFile, defaultMainDspPrimaryIpAddr, defaultMainDspSecondaryIpAddr, defaultBackupDspPrimaryIpAddr, defaultBackupDspSecondaryIpAddr);
        }

        public static void DspConnectionHandler(object sender, ServerCommandDataEventArgs e)
        {
            SeverityTraceSourceDsp.TraceEvent(TraceEventType.Verbose, 0, "DspConnectionHandler notified of Project cmd {0} {1}", e.Data.CmdType, e.Data.State);
            // Other command types and states are only traced. On the first matching notification
            // the handler unsubscribes itself from the project's command-state event, so the
            // reconnection threads start once per subscription.
            if (e.Data.CmdType == CommandType.WaitForConsoleConfig && e.Data.State == CommandState.CommandFinished)
            {
                Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged -= DspConnectionHandler;
                AudioEngine.Instance.StartReconnectionThreads();
            }
        }

        /// <summary>
        /// Exposes the engine singleton; each read returns AudioEngine.Instance.
        /// </summary>
        internal static AudioEngine AddCommand
        {
            get
            {
                return AudioEngine.Instance;
            }
        }
    }
}
