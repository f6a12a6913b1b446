/*
 * Finds the send and return record IO domains under a path slot domain and pairs their child
 * domain addresses by position into PairedIO entries, with the send address as Output and the
 * return address as Input. GetPathSendReturnComponentPairs first calls TryGetPathSendAndReturnIO,
 * which looks through the slot's child domains by name, and then calls GetComponentPairs, which
 * zips the two child address lists. Child domains always come from
 * NetManager.Instance.Domains.GetSubDomains. A missing record domain or an empty child list gives
 * null, and unequal child counts throw.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using RehearseMode;

namespace PRIRORA.RehearseMode
{
    internal static class PathSlotExtensions
    {
        /// <summary>
        /// The three names are matched with string.Contains, so they are case-sensitive substring
        /// tests, not whole-name tests.
        /// </summary>
        private const string RecordName = "Record";
        private const string SendName = "Send";
        private const string ReturnName = "Return";
        public static PairedIO[] GetPathSendReturnComponentPairs(this Slot pathSlotDomain)
        {
            PriroraAssert.Assert(pathSlotDomain != null, "pathSlotDomain is null.");
            Io pathSendIO;
            Io pathReturnIO;
            // The result is null, not an empty array, when either record IO is missing or either
            // one has no child domains.
            return !TryGetPathSendAndReturnIO(pathSlotDomain, out pathSendIO, out pathReturnIO) ? null : GetComponentPairs(pathSendIO, pathReturnIO);
        }
        private static Domain[] GetChildDomains(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain is null.");
            return NetManager.Instance.Domains.GetSubDomains(domain.Address);
        }
        private static bool TryGetPathSendAndReturnIO(Slot pathSlotDomain, out Io pathSendIO, out Io pathReturnIO)
        {
            PriroraAssert.Assert(pathSlotDomain != null, "pathSlotDomain != null.");
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", pathSlotDomain);
            pathSendIO = pathReturnIO = null;
            // Only children whose name contains "Record" are candidates for both the send and the
            // return IO.
            var recordDomains = GetChildDomains(pathSlotDomain).Where(domain => domain.Name.Contains(RecordName)).ToArray();
            if (recordDomains.Length == 0)
            {
                return false;
            }
            // Only the first name match is used. If that domain is not an Io, the as-cast gives
            // null and the lookup fails, even if a later match is an Io.
            pathSendIO = recordDomains.FirstOrDefault(domain => domain.Name.Contains(SendName)) as Io;
            if (pathSendIO == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", pathSlotDomain);
                return false;
            }
            pathReturnIO = recordDomains.FirstOrDefault(domain => domain.Name.Contains(ReturnName)) as Io;
            if (pathReturnIO == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", pathSlotDomain);
                return false;
            }
            return true;
        }
        private static PairedIO[] GetComponentPairs(Io pathSendIO, Io pathReturnIO)
        {
            PriroraAssert.Assert(pathSendIO != null, "pathSendIO is null.");
            PriroraAssert.Assert(pathReturnIO != null, "pathReturnIO is null.");
            var sendAddresses = GetChildDomains(pathSendIO).Select(domain => domain.Address).ToArray();
            if (sendAddresses.Length == 0)
            {
                return null;
            }
            var returnAddresses = GetChildDomains(pathReturnIO).Select(domain => domain.Address).ToArray();
            if (returnAddresses.Length == 0)
            {
                return null;
            }
            // Empty lists give null, but two non-empty lists of unequal length are an error.
            if (sendAddresses.Length != returnAddresses.Length)
            {
                throw new InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));
            }
            // Pairs are formed by index in GetSubDomains order. For example, send children [A, B]
            // and return children [C, D] give {Output A, Input C} and {Output B, Input D}.
            return sendAddresses.Zip(returnAddresses, (sendAddress, returnAddress) => new PairedIO
            {
                Output = sendAddress,
                Input = returnAddress
            }).ToArray();
        }
   }
}
