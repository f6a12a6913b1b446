/*
 * Session object that routes a batch of subjects to target addresses for auto routing.
 * SplitPluginAndReplacePage checks under a lock that OpenViewAndReplacePage holds and that the
 * targets are valid, then reads the router context. It routes outside the lock through an
 * AddressRouter, then locks again to report failures only if OpenViewAndReplacePage still holds.
 * Validation errors and failure reports are traced and also sent to the client as long-duration
 * error messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    sealed class TextFileTypeOutlineAttribute : ProcessEditorOutlineAttribute
    {
        internal TextFileTypeOutlineAttribute(ISessionContext context, int sessionId, SubjectsToDomainsMapper mapper)
            : base(context, sessionId, mapper)
        {
        }

        public bool SplitPluginAndReplacePage(AutoRoute[] autoRoutes)
        {
            // A null batch gives null subjects and targets, which ValidateTargets rejects with the
            // invalid-domains message. Otherwise both arrays keep the order of autoRoutes.
            var subjects = autoRoutes == null ? null : autoRoutes.Select(v => v.Subject).ToArray();
            var targets = autoRoutes == null ? null : autoRoutes.Select(v => v.Target).ToArray();
            Router routingContext;
            bool failed;

            // The lock covers only the checks and the read of Context.RoutingContext; routing runs
            // unlocked, so other users of managerIDAnduserDataMap are not held up while it runs.
            lock (this.managerIDAnduserDataMap)
            {
                if (!this.OpenViewAndReplacePage)
                {
                    return false;
                }

                if (!this.ValidateTargets(targets, MakeRoutesFailedMessage))
                {
                    return false;
                }

                routingContext = Context.RoutingContext;
            }

            var results = new List<Result>();
            // The router is disposed when routing ends, even if MakeRoutes throws.
            using (var router = new AddressRouter(targets, routingContext))
            {
                results.AddRange(router.MakeRoutes(subjects, null));
            }

            // Any non-Ok result fails the whole batch. For example, results [Ok, R, R] return
            // false and report one message for R with count 2.
            failed = results.Any(v => v != Result.Ok);
            if (failed)
            {
                lock (this.managerIDAnduserDataMap)
                {
                    // Checked again because this state may have changed while routing ran without
                    // the lock.
                    if (this.OpenViewAndReplacePage)
                    {
                        this.ReportFailures(MakeRoutesFailedMessage, results);
                    }
                }
            }

            return !failed;
        }

        private const string MakeRoutesFailedMessage = "Failed to make route(s)";

        /// <summary>
        /// Counts are per result kind and one message is sent per kind with its total, so three
        /// identical failures send one message with count 3.
        /// </summary>
        private void ReportFailures(string prefix, IEnumerable<Result> results)
        {
            var counts = new Dictionary<Result, int>();
            foreach (var v in results.WhereNotOk())
            {
                if (counts.ContainsKey(v))
                {
                    counts[v]++;
                }
                else
                {
                    counts[v] = 1;
                }
            }

            foreach (var count in counts)
            {
                var message = string.Format("{0}: {1} (count {2})", prefix, count.Key, count.Value);
                this.TraceSource.TraceEvent(TraceEventType.Error, 0, message);
                this.Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }

        private bool ValidateTargets(Address[] targets, string prefix)
        {
            if (targets == null)
            {
                var invalidMessage = prefix + ": provided domains are invalid";
                this.TraceSource.TraceEvent(TraceEventType.Error, 0, invalidMessage);
                this.Context.SendMessage(new ErrorMsgEventArgs(invalidMessage, MsgAssignerArgs.StatusMessageDuration.Long));
                return false;
            }

            if (targets.Length == 0)
            {
                var emptyMessage = prefix + ": no domains provided for routing";
                this.TraceSource.TraceEvent(TraceEventType.Error, 0, emptyMessage);
                this.Context.SendMessage(new ErrorMsgEventArgs(emptyMessage, MsgAssignerArgs.StatusMessageDuration.Long));
                return false;
            }

            // Otherwise the targets pass only when none equals Address.FullyMasked, and this case
            // sends no message.
            return targets.All(v => !v.Equals(Address.FullyMasked));
        }
    }
}
