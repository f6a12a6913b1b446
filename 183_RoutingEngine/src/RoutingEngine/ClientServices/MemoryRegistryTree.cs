/*
 * Extension helpers that check subject or address input before routing and trace an error under
 * the caller's context text when the check fails. JoinAspect returns null on failure and otherwise
 * a dictionary keyed by subject. UnregisterEditor returns false on failure and true otherwise.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;


namespace RoutingEngine.ClientServices
{
	public static class MemoryRegistryTree
	{
		public static Dictionary<AddressedSubject, Address> JoinAspect(this IList<AddressedSubject> subjects, TraceSource trace, string context)
		{
			// An empty list returns null, and so does a list in which any address is fully masked.
			if (!subjects.Any()) {trace.TraceEvent(TraceEventType.Error, 0, "{0} No subjects provided", context); return null;}
			if (subjects.Any(subject => subject.Address.IsFullyMasked)) {trace.TraceEvent(TraceEventType.Error, 0, "{0} One or more provided subjects are invalid", context); return null;}

			// ToDictionary throws if two subjects compare equal as keys, so duplicates are not
			// turned into a null result.
			return subjects.ToDictionary(subject => subject, subject => subject.Address);
		}
		public static bool UnregisterEditor(this IEnumerable<Address> addresses, TraceSource trace, string context)
		{
			// First throws on an empty sequence. All addresses must share the first one's IOStyle,
			// and none may be fully masked.
			Address firstAddress = addresses.First();
			if (firstAddress.IsFullyMasked || addresses.Skip(1).Any(address => address.IsFullyMasked || address.IOStyle != firstAddress.IOStyle))
			{
				string errorMessage = $"{context} Provided range of subjects is invalid";
				trace.TraceEvent(TraceEventType.Error, 0, errorMessage);
				return false;
			}

			return true;
		}
	}
}
