/*
 * Extension methods that look under a slot domain for child domains whose names contain "Record",
 * choosing one that also contains "Send" and one that contains "Return". They pair the child ports
 * of those two by position into PairedIO entries, with the send port as Output and the return port
 * as Input. The result is null when either domain is missing or either side has no ports, and an
 * exception is thrown when the port counts differ.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode {

	internal static class PartitionDesignerActivityQueue {

		private const string recordMarker = "Record";
		private const string sendMarker = "Send";
		private const string returnMarker = "Return";

		/// <summary>
		/// Null, not an empty array, signals that the slot has no usable record send/return pair or
		/// no ports; DeploymentLoaderActivityQueue treats that as nothing to assign.
		/// </summary>
		public static PairedIO[] FreeCondition(this Slot pathSlotDomain) {
			PriroraAssert.Assert(pathSlotDomain != null, "pathSlotDomain is null.");
			Io pathSendIO, pathReturnIO;
			if (!GetPathSendAndReturnIO(pathSlotDomain, out pathSendIO, out pathReturnIO))
				return null;
			return PairPorts(pathSendIO, pathReturnIO);
		}

		private static Domain[] GetChildDomains(this Domain domain) {
			PriroraAssert.Assert(domain != null, "domain is null.");
			return NetManager.Instance.Domains.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Static);
		}

		private static bool GetPathSendAndReturnIO(Slot pathSlotDomain, out Io pathSendIO, out Io pathReturnIO) {
			PriroraAssert.Assert (pathSlotDomain != null, "pathSlotDomain != null.");
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", pathSlotDomain);
			pathSendIO = pathReturnIO = null;
			// The name checks use string.Contains, which is an ordinal, case-sensitive substring
			// match, so "record" in lower case does not qualify.
			var subDomains = pathSlotDomain.GetChildDomains()
				.Where(d => d.Name.Contains(recordMarker))
				.ToArray();
			if (subDomains.Length == 0)
				return false;
			// FirstOrDefault takes the first "Send" name and only then casts, so if that domain is
			// not an Io the result is null even when a later match is one; a name containing both
			// markers can serve as send and return.
			pathSendIO = subDomains.FirstOrDefault(d => d.Name.Contains(sendMarker)) as Io;
			if (pathSendIO == null) {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", pathSlotDomain);
				return false;
			}
			pathReturnIO = subDomains.FirstOrDefault(d => d.Name.Contains(returnMarker)) as Io;
			if (pathReturnIO == null) {
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", pathSlotDomain);
				return false;
			}
			return true;
		}

		private static PairedIO[] PairPorts(Io pathSendIO, Io pathReturnIO) {
			PriroraAssert.Assert(pathSendIO != null, "pathSendIO is null.");
			PriroraAssert.Assert(pathReturnIO != null, "pathReturnIO is null.");
			var sendPorts = pathSendIO.GetChildDomains().Select(d => d.Address).ToArray();
			if (sendPorts.Length == 0)
				return null;
			var receivePorts = pathReturnIO.GetChildDomains().Select(d => d.Address).ToArray();
			if (receivePorts.Length == 0)
				return null;
			// For example, 8 send ports against 6 return ports throws rather than pairing 6 of
			// them.
			if (sendPorts.Length != receivePorts.Length)
				throw new System.InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendPorts.Length, receivePorts.Length));
			// The i-th send port pairs with the i-th return port, in the order GetSubDomains
			// returns them.
			return sendPorts.Zip (receivePorts, 
				  (sendPort, receivePort) => new PairedIO {
					  Output = sendPort,
					  Input = receivePort
			})
				.ToArray();
		}

	}
}
