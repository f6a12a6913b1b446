using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.LicenceManager
{
    /// <summary>
    /// The server's licences: which features are licensed, the licence details the displays list, the licences
    /// imported, expired and deleted. This build holds no licence store and no licence check that could grant one, so
    /// every licence is refused: no feature is licensed, an import licenses nothing, and there is nothing to expire or
    /// delete. The start goes on as it does when a licence is refused.
    /// </summary>
    public class LicenceManager
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LicenceManager", SourceLevels.Warning);

        private LicenceManager()
        {
        }

        /// <summary>
        /// Raised with the licensed features (LicensedFeaturesValueEventArgs) when they are published.
        /// </summary>
        public event EventHandler handlerEnabled;

        /// <summary>
        /// Raised with the licence details (LicenceDetailsListValueEventArgs) when they are listed.
        /// </summary>
        public event EventHandler query;

        public void Initialise()
        {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "No licence is held: every licensed feature is refused.");
            Publish();
        }

        public void ImportLicenceDetailsData()
        {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "Licence import refused: no licence can be validated.");
            Publish();
        }

        public void ForceExpireLicence(string licenceKey)
        {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "No licence {0} is held to expire.", licenceKey);
        }

        /// <summary>
        /// Deletes the expired licences: none is held.
        /// </summary>
        public void UpdateDisk()
        {
            Publish();
        }

        /// <summary>
        /// Deletes the invalid licences: none is held.
        /// </summary>
        public void ExitDisk()
        {
            Publish();
        }

        /// <summary>
        /// Deletes the licences the details list names (deleteMode "Individual": the ones chosen on the display): none is
        /// held.
        /// </summary>
        public void OrderMenu(LicenceDetailsListValueEventArgs licences, string deleteMode)
        {
            s_trace.TraceEvent(TraceEventType.Warning, 0, "No licence is held to delete ({0}).", deleteMode);
            Publish();
        }

        /// <summary>
        /// Publishes the licensed features (none) and the licence details (none).
        /// </summary>
        private void Publish()
        {
            handlerEnabled?.Invoke(this, new LicensedFeaturesValueEventArgs());
            query?.Invoke(this, new LicenceDetailsListValueEventArgs(new List<LicenceDetailDisplayValues>(), Environment.MachineName));
        }
    }
}
