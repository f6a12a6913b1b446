/*
 * Extension helpers that check subject and address sequences, trace problems with a
 * caller-supplied prefix, and map addressed subjects to their parsed addresses.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    public static class IconInvokerServerLayout
    {
        /// <summary>
        /// Returns null, not an empty dictionary, when the list is empty or any subject has a null
        /// or empty AddressString. Otherwise it keys each subject to Address.Parse of its string,
        /// so a duplicate subject makes ToDictionary throw and parse errors propagate.
        /// </summary>
        public static Dictionary<AddressedSubject, Address> DeployIcon(
            this IList<AddressedSubject> subjects,
            TraceSource trace,
            string prefix)
        {
            if (!subjects.Any())
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} No subjects provided", prefix);
                return null;
            }

            if (subjects.Any(IsMissingAddress))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} One or more provided subjects are invalid", prefix);
                return null;
            }

            return subjects.ToDictionary(SelectSubject, ParseAddress);
        }

        /// <summary>
        /// Requires a non-empty sequence, because First throws on empty input. Each later address
        /// must be unmasked and share the first address's IOStyle. For example, two addresses with
        /// equal styles give true, and a differing style gives false with an error trace.
        /// </summary>
        public static bool  PrintStub(this IEnumerable<Address> addresses, TraceSource trace, string prefix)
        {
            var first = addresses.First();
            if (addresses.Skip(1).Any(
                address => address.IsFullyMasked || address.IOStyle != first.IOStyle))
            {
                var message = $"{prefix} Provided range of subjects is invalid";
                trace.TraceEvent(TraceEventType.Error, 0, message);
                return false;
            }
            return true;
        }

        private static bool IsMissingAddress(AddressedSubject subject) => string.IsNullOrEmpty(subject.AddressString);

        private static AddressedSubject SelectSubject(AddressedSubject subject) => subject;

        private static Address ParseAddress(AddressedSubject subject) => Address.Parse(subject.AddressString);
    }
}
