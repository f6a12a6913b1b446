/*
 * Handles SoundcardBootError messages from any DSP connection. Each message's board ID and
 * firmware version are logged at error level with the sender's redundancy rank. The handler then
 * asks the connection manager for that rank to run UpdateApp for its current hardware variant.
 * This happens on every such message, with no count or check for repeats.
 */
using AudioEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib
{
    public class DspSoundcardBootErrorMessageHandler
    {
        #region Private Fields
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DspSoundCardBootErrorMessageHandler", SourceLevels.Warning);
        #endregion Private Fields

        #region Public Constructors
        public DspSoundcardBootErrorMessageHandler(DspConnections dspConnections)
        {
            dspConnections.ShowBitmap(RxCmd.SoundcardBootError, OnSoundcardBootError);            
        }
        /// <summary>
        /// Looks up the manager for the rank through the AudioEngine.Instance singleton. The
        /// hardware variant passed to UpdateApp is whatever that manager holds at this moment.
        /// </summary>
        private void ReloadDspSoftware(RedundancyRank dspRank)
        {
            AudioEngine.AudioEngineConnectionManager connectionManager = AudioEngine.Instance.GetPerConnectionManager(dspRank);
            DspHardwareVariant hardwareVariant = connectionManager.DspHardwareVariant;
            connectionManager.DspSoftwareUpdater.UpdateApp(hardwareVariant);
        }
        #endregion Public Constructors

        #region Private Methods
        private void OnSoundcardBootError(ConnectionConverter payload)
        {
            // The rank comes from the message's source, so the reload targets the DSP that
            // reported the error.
            RedundancyRank redundancyRank = payload.CloseBookmark.DspRedundancyRank;
            string dspRank = redundancyRank.ToDescription();
            // The ID must be read before the version, to match the payload order.
            uint id = payload.SaveStub();
            uint version = payload.SaveStub();
            s_trace.TraceEvent(TraceEventType.Error, 0, "Received Soundcard Boot Error message from {0} DSP. Soundcard board ID {1}, firmware version {2}.", dspRank, id, version);
            ReloadDspSoftware(redundancyRank);
        }
        #endregion Private Methods        
    }
}
