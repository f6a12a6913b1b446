/*
 * Turns a slot into pairs of output and input addresses. The slot's sub-domains whose names
 * contain "Record" are searched for a send Io and a return Io, and the children of each are then
 * zipped by position into connection entries. LoadActivity is the only public entry. CloseStub has
 * to succeed before QuoteOptions runs, because QuoteOptions dereferences both Ios. A null result
 * means the slot has no matching send or return, or one side has no children; unequal child counts
 * throw instead.
 */
namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RehearseMode;

    internal static class ActivityManagerActivityService
    {
        /// <summary>
        /// These are name fragments matched with string.Contains, so a name qualifies if it holds
        /// the fragment anywhere, with case-sensitive matching.
        /// </summary>
        private const string Record = "Record";

        private const string Send = "Send";

        private const string Return = "Return";

        public static ConnectionCollectionActivityService[] LoadActivity(this Slot slot)
        {
            Io send, record;

            if (!CloseStub(slot, out send, out record))
            {
                return null;
            }

            return QuoteOptions(send, record);
        }

        /// <summary>
        /// Fetches a domain's sub-domains by address from the environment's DeployDockingPane,
        /// passing the two zeros through unchanged; the slot and both Ios go through this.
        /// </summary>
        private static Domain[] IncreaseAction(this Domain pathComponent)
        {
            return
                RehearsalEnvironment.DeployDockingPane.GetSubDomains(pathComponent.Address, 0, 0);
        }

        private static bool CloseStub(Slot slot, out Io send, out Io record)
        {
            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "GetPathSendAndReturnIO(\"{0}\").",
                slot);

            // Both outs are cleared first so that every false return leaves them null.
            send = record = null;

            // Only sub-domains whose names contain "Record" are candidates; a slot with none fails
            // without the trace that the other two failures write.
            var pathComponents =
                slot.IncreaseAction().Where(d => d.Name.Contains(ActivityManagerActivityService.Record)).ToArray();

            if (pathComponents.Length == 0)
            {
                return false;
            }

            // The first candidate whose name also contains "Send" is taken; if it is not an Io,
            // the cast yields null and the slot is rejected even when a later candidate is an Io.
            send =
                pathComponents.FirstOrDefault(d => d.Name.Contains(ActivityManagerActivityService.Send)) as Io;

            if (send == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "GetPathSendAndReturnIO(\"{0}\") path has no record send.",
                    slot);

                return false;
            }

            // The return side is chosen the same way, so one domain whose name holds both "Send"
            // and "Return" would serve as both.
            record =
                pathComponents.FirstOrDefault(d => d.Name.Contains(ActivityManagerActivityService.Return)) as Io;

            if (record == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "GetPathSendAndReturnIO(\"{0}\") path has no record return.",
                    slot);

                return false;
            }

            return true;
        }

        private static ConnectionCollectionActivityService[] QuoteOptions(Io send, Io record)
        {
            var outputs = send.IncreaseAction().Select(d => d.Address).ToArray();

            if (outputs.Length == 0)
            {
                return null;
            }

            var inputs = record.IncreaseAction().Select(d => d.Address).ToArray();

            if (inputs.Length == 0)
            {
                return null;
            }

            // Entries are paired by position, so both sides need the same count; for example, 3
            // send children and 2 return children throw instead of dropping one.
            if (outputs.Length != inputs.Length)
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Mismatched component counts: {0} in send whereas {1} in return.",
                        outputs.Length,
                        inputs.Length));
            }

            return outputs.Zip(inputs, (o, i) => new ConnectionCollectionActivityService { Output = o, Input = i }).ToArray();
        }
    }
}
