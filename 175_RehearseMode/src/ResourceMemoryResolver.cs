/*
 * Builds send/return component pairs for a slot. Among the slot's record sub-domains whose names
 * contain "Record", the first named with "Send" and the first named with "Return" must both be Io.
 * Their own record sub-domains are then paired by position. A null result means the slot has
 * nothing to pair.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RehearseMode;
using System;
using System.Diagnostics;
using System.Linq;

namespace RehearseMode
{
	internal static class ResourceMemoryResolver
	{
		private const string RecordMarker = "Record";

		private const string SendMarker = "Send";

		private const string ReturnMarker = "Return";

		public static AssistantAttributeMemoryResolver[] CopyResource(this Slot slot)
		{
			Io sendIo, returnIo;
			if (GetPathSendAndReturnIO(slot, out sendIo, out returnIo))
				return PairComponents(sendIo, returnIo);

			return null;
		}

		private static Domain[] GetRecordSubDomains(this Domain domain)
		{
			// Lists sub-domains through RehearsalEnvironment.JoinVector, filtered to record style
			// and Signals.Fire.
			return RehearsalEnvironment.JoinVector.GetSubDomains(domain.Address, IoStyle.Record, Signals.Fire);
		}

		private static bool GetPathSendAndReturnIO(Slot slot, out Io sendIo, out Io returnIo)
		{
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", new object[]
			{
				slot
			});
			sendIo = (returnIo = null);
			// Names are matched by case-sensitive substring, so one name containing both "Send"
			// and "Return" could serve as both ends.
			Domain[] records = Enumerable.ToArray(Enumerable.Where(slot.GetRecordSubDomains(), domain => domain.Name.Contains(RecordMarker)));
			if (records.Length == 0)
				return false;
			// The as cast gives null when the first "Send" match is not an Io, even if a later
			// match is.
			sendIo = (Enumerable.FirstOrDefault(records, domain => domain.Name.Contains(SendMarker)) as Io);
			if (sendIo == null)
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", new object[]
				{
					slot
				});
				return false;
			}
			returnIo = (Enumerable.FirstOrDefault(records, domain => domain.Name.Contains(ReturnMarker)) as Io);
			if (returnIo == null)
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", new object[]
				{
					slot
				});
				return false;
			}
			return true;
		}

		private static AssistantAttributeMemoryResolver[] PairComponents(Io sendIo, Io returnIo)
		{
			Address[] sendAddresses = Enumerable.ToArray(Enumerable.Select(sendIo.GetRecordSubDomains(), domain => domain.Address));
			if (sendAddresses.Length == 0)
			{
				return null;
			}
			Address[] returnAddresses = Enumerable.ToArray(Enumerable.Select(returnIo.GetRecordSubDomains(), domain => domain.Address));
			if (returnAddresses.Length == 0)
			{
				return null;
			}
			// An empty side already returned null, so only unequal non-zero counts reach here,
			// e.g. 3 send against 2 return throws.
			if (sendAddresses.Length != returnAddresses.Length)
			{
				throw new InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));
			}
			// The i-th send address becomes Output and the i-th return address becomes Input.
			return Enumerable.ToArray(Enumerable.Zip(sendAddresses, returnAddresses, (sendAddress, returnAddress) => new AssistantAttributeMemoryResolver()
			{
				Output = sendAddress,
				Input = returnAddress
			}));
		}
	}
}
