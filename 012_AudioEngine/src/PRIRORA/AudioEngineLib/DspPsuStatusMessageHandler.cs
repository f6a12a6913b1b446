/*
 * Keeps the last known Main and Backup PSU state for every DSP rank that had a connection at
 * construction, all starting false. Each PmbusStatus message supplies two flags, Main then Backup,
 * for the sending DSP's rank. Each flag that differs from the stored one is saved and raised
 * through DspPsuStatusChanged. Both flags are logged on every message, whether or not they
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using AudioEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.AudioEngineLib
{
    //This class provides a mapping for a DSP and its corresponding PSU state.
    public class DspPsuStatusMessageHandler
    {
        #region Private Fields
        private const string m_logMessageStart = "HandlePmbusStatusMessage - Dsp Psu Status - ";
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DspPsuStatusMessageHandler", SourceLevels.Information);
        /// <summary>
        /// The outer key is the DSP rank and the inner key is the PSU rank.
        /// </summary>
        private readonly Dictionary<RedundancyRank, Dictionary<RedundancyRank, bool>> m_dspPsuStatus;
                
        public static readonly RedundancyRank[] PsuRedundancyRanks = { RedundancyRank.Main, RedundancyRank.Backup };
        #endregion Private Fields

        #region Public Constructors
        public DspPsuStatusMessageHandler(DspConnections dspConnections)
        {            
            m_dspPsuStatus = new Dictionary<RedundancyRank, Dictionary<RedundancyRank, bool>>(dspConnections.RedundancyRanksWithConnections.Count());
            foreach (RedundancyRank dspRedundancyRank in dspConnections.RedundancyRanksWithConnections)
            {
                m_dspPsuStatus[dspRedundancyRank] = new Dictionary<RedundancyRank, bool>(PsuRedundancyRanks.Length);
                foreach (RedundancyRank psuRedundancyRank in PsuRedundancyRanks)
                {
                    // Starting at false means a first report of false raises no event, while a
                    // first report of true raises one.
                    m_dspPsuStatus[dspRedundancyRank][psuRedundancyRank] = false;
                }
            }

            dspConnections.ShowBitmap(RxCmd.PmbusStatus, HandlePmbusStatusMessage);
        }
        #endregion Public Constructors

        #region Public Fields
        /// <summary>
        /// This is a public delegate field, not an event, so outside code can also replace it or
        /// invoke it directly.
        /// </summary>
        public EventHandler<DspPsuStatusEventArgs> DspPsuStatusChanged;
        #endregion Public Fields

        #region Public Methods
        /// <summary>
        /// Raises the change without touching the stored table. Calling it directly leaves the
        /// table as it was.
        /// </summary>
        public void OnDspPsuStatesChanged(DspPsuStatus psuStatus)
        {
            DspPsuStatusChanged?.Invoke(this, new DspPsuStatusEventArgs(psuStatus));
        }

        private void HandlePmbusStatusMessage(ConnectionConverter payload)
        {            
            bool primaryPsuState = payload.SearchPath();
            bool secondaryPsuState = payload.SearchPath();

            // Main must be updated before Backup, to match the read order. The DSP rank must be
            // one present at construction, or the dictionary lookup throws KeyNotFoundException.
            HandlePmbusStatusMessage(payload.CloseBookmark.DspRedundancyRank, RedundancyRank.Main, primaryPsuState);
            HandlePmbusStatusMessage(payload.CloseBookmark.DspRedundancyRank, RedundancyRank.Backup, secondaryPsuState);
            // Logging runs after both updates and does not depend on whether anything changed.
            s_trace.TraceEvent(TraceEventType.Information, 0,  m_logMessageStart + TraceMessageBuilder(payload.CloseBookmark.DspRedundancyRank, RedundancyRank.Main, primaryPsuState));
            s_trace.TraceEvent(TraceEventType.Information, 0,  m_logMessageStart + TraceMessageBuilder(payload.CloseBookmark.DspRedundancyRank, RedundancyRank.Backup, secondaryPsuState));
        }

        private void HandlePmbusStatusMessage(RedundancyRank dspRank, RedundancyRank psuRank, bool psuState)
        {            
            // Equal values are ignored, so repeating a state raises nothing.
            if (psuState != m_dspPsuStatus[dspRank][psuRank])
            {
                m_dspPsuStatus[dspRank][psuRank] = psuState;
                OnDspPsuStatesChanged(new DspPsuStatus(dspRank, psuRank, psuState));
            }            
        }
        
        public static string GetRedundancyRankName(RedundancyRank rank)
        {
            // Enum.GetName returns null for a value that is not defined, and StringBuilder.Append
            // then adds nothing for it.
            return Enum.GetName(typeof(RedundancyRank), rank);
        }		

		/// <summary>
		/// For example, (Main, Backup, true) produces "Main Dsp, Backup Psu: True".
		/// </summary>
		public static string TraceMessageBuilder(RedundancyRank dspRank, RedundancyRank psuRank, bool status)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(GetRedundancyRankName(dspRank));
            builder.Append(" Dsp, ");
            builder.Append(GetRedundancyRankName(psuRank));
            builder.Append(" Psu: ");
            builder.Append(status.ToString());
            return builder.ToString();
        }
		
		public static string TraceMessageBuilder(DspPsuStatus psuStatus)
        {            
            return TraceMessageBuilder(psuStatus.DspRedundencyRank, psuStatus.PsuRedundancyRank, psuStatus.State);
        }
        #endregion Public Methods
    }
}
