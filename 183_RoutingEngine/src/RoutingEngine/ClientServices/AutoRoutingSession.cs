/*
 * Turns a batch of AutoRoute pairs into one AddressRouter call that has the targets as its domains
 * and the subjects as the other end. The data lock is held only to check the session state,
 * validate the targets and take the router. Routes are made outside the lock, and the lock is
 * taken again to report failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal sealed class AutoRoutingSession : Session
    {
        #region Constants

        /// <summary>
        /// Used as the prefix of both the traced errors and the error messages sent to the client.
        /// </summary>
        const string MakeRoutesFailedMessage = "Failed to make route(s)";

        #endregion // Constants

        #region Life Cycle

        internal
        AutoRoutingSession(ISessionContext context, int sessionId,
            SubjectsToDomainsMapper mapper)
            : base(context, mapper)
        {
        }

        #endregion // Life Cycle

        #region Implementation

        public bool MakeAutoRoutes(AutoRoute[] autoRoutes)
        {
            Router r;
            // Subjects and targets become parallel arrays; a null autoRoutes makes both null,
            // which ValidateDomains then rejects.
            Address[] s = autoRoutes == null ? null : autoRoutes.
                Select(autoRoute => autoRoute.Subject).
                ToArray();
            Address[] t = autoRoutes == null ? null : autoRoutes.
                Select(autoRoute => autoRoute.Target).
                ToArray();
            lock (m_dataLock)
            {
                if (!CanGetData)
                    return false;
                if (!ValidateDomains(t, AutoRoutingSession.MakeRoutesFailedMessage))
                    return false;
                // The router is read under the lock but used after it is released.
                r = (Router)Context.RoutingContext;
            }

            List<Result> u = new List<Result>();
            // A null behaviour makes MakeRoutes fall back to RoutingBehaviour.DefaultBehaviour;
            // the router is disposed right after this one call.
            using (AddressRouter z = new AddressRouter(t, r))
                u.AddRange(z.MakeRoutes(s, null));

            // Any result other than Ok counts as failure; an empty result array gives success.
            bool v = u.Any(result => result != Result.Ok);
            if (v)
            {
                lock (m_dataLock)
                {
                    // CanGetData is checked again because the session state may have changed while
                    // routing ran without the lock.
                    if (CanGetData)
                        ReportFailures(AutoRoutingSession.MakeRoutesFailedMessage, u);
                }
            }

            return !v;
        }

        #endregion // Implementation

        private bool ValidateDomains(Address[] domains, string messagePrefix)
        {
            if (domains == null)
            {
                string r = messagePrefix + ": provided domains are invalid";
                TraceSource.TraceEvent(TraceEventType.Error, 0, r);
                Context.SendMessage(new ErrorMsgEventArgs(r));

                return false;
            }
            if (domains.Length == 0)
            {
                string s = messagePrefix + ": no domains provided for routing";
                TraceSource.TraceEvent(TraceEventType.Error, 0, s);
                Context.SendMessage(new ErrorMsgEventArgs(s));

                return false;
            }
            // A fully masked target fails validation silently: unlike the two cases above, nothing
            // is traced or sent.
            return domains.All(domain => !domain.Equals(Address.FullyMasked));
        }

        private void ReportFailures(string messagePrefix, IEnumerable<Result> results)
        {
            // Holds a running count for each distinct Result, and one message goes out per
            // failure; for results A, A the messages end in "(count 1)" and then "(count 2)".
            Dictionary<Result, int> r = new Dictionary<Result, int>();
            foreach (Result t in results.WhereNotOk())
            {
                if (r.ContainsKey(t))
                    r[t]++;
                else
                    r[t] = 1;

                string u = string.Format("{0}: {1} (count {2})", messagePrefix, t, r[t]);
                TraceSource.TraceEvent(TraceEventType.Error, 0, u);
                Context.SendMessage(new ErrorMsgEventArgs(u));
            }
        }
    }
}
