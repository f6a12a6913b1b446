/*
 * Turns a slot into pairs of output and input addresses for rehearsal. PublishGroup asks the
 * environment for the slot's undirected, regular sub-domains and keeps those whose names contain
 * "Record". Of those, the first whose name also contains "Send" must be an Io, and so must the
 * first containing "Return". The sub-domain addresses of send and return are then paired by
 * position. Any missing or empty piece yields null, and unequal counts throw.
 */
namespace RehearseMode
{
    using System;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RehearseMode;

    internal static class ActivityOptionsGroupAttribute
    {
        private const string RecordMarker = "Record";

        private const string SendMarker = "Send";

        private const string ReturnMarker = "Return";

        public static ConditionTreeGroupAttribute[] PublishGroup(this Slot slot)
        {
            Io send;
            Io ret;
            if (!TryGetPathSendAndReturnIO(slot, out send, out ret))
            {
                return null;
            }
            return GetPathIOs(send, ret);
        }

        /// <summary>
        /// Every lookup here goes through RehearsalEnvironment.AllocateXmlFile with the same
        /// undirected style and regular signals, so slots and Io domains are searched alike.
        /// </summary>
        private static Domain[] GetSubDomains(this Domain domain)
        {
            return RehearsalEnvironment.AllocateXmlFile.GetSubDomains(
                domain.Address, IoStyle.Undirected, Signals.Regular);
        }

        private static bool TryGetPathSendAndReturnIO(Slot slot, out Io send, out Io ret)
        {
            RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", slot);
            // Both outs are cleared first, so every false return leaves them null.
            send =
                ret = null;
            Domain[] recordDomains =
                slot.GetSubDomains()
                            .Where(d => d.Name.Contains(RecordMarker))
                            .ToArray();
            if (recordDomains.Length == 0)
            {
                return false;
            }
            // Only the first name match is tried; if it is not an Io the cast gives null and a
            // later matching Io is not considered. A name containing both markers would serve as
            // send and return.
            send = recordDomains.FirstOrDefault(d => d.Name.Contains(SendMarker)) as Io;
            if (send == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", slot);
                return false;
            }
            ret = recordDomains.FirstOrDefault(d => d.Name.Contains(ReturnMarker)) as Io;
            if (ret == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", slot);
                return false;
            }
            return true;
        }

        private static ConditionTreeGroupAttribute[] GetPathIOs(Io send, Io ret)
        {
            Address[] sendAddresses =
                send.GetSubDomains()
                            .Select(d => d.Address)
                            .ToArray();
            if (sendAddresses.Length == 0)
            {
                return null;
            }
            Address[] returnAddresses =
                ret.GetSubDomains()
                             .Select(d => d.Address)
                             .ToArray();
            if (returnAddresses.Length == 0)
            {
                return null;
            }
            // Zip alone would drop the surplus of the longer list silently, so unequal counts are
            // raised instead.
            if (sendAddresses.Length != returnAddresses.Length)
            {
                throw new InvalidOperationException(
                    string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));
            }
            // Send addresses become Output and return addresses Input, by position: send [A, B]
            // and return [C, D] give (Output A, Input C) and (Output B, Input D).
            return sendAddresses.Zip(returnAddresses, (output, input) => new ConditionTreeGroupAttribute {Output = output, Input = input}).ToArray();
        }
    }
}
