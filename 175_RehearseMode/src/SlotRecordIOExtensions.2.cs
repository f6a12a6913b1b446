/*
 * Finds a slot's record send and record return IOs by the names of its child domains, then pairs
 * their children by position into input/output trees. TryGetSendAndReturnIO keeps the children
 * whose names contain the record tag, and PairComponents reads each IO's own children through the
 * order toolbar. Any missing piece yields null; only a mismatch in counts throws.
 */
namespace RehearseMode
{
	using System;

	using System.Diagnostics;
	using System.Linq;

	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;

	static class SlotRecordIOExtensions
	{
		// ModelServer RecordSend & RecordReturn components have 'Record' in their names.
		const string RecordTag = "Record";
		const string SendTag = "Send";
		const string ReturnTag = "Return";
		
		public static ActionScopeMethodTree[] GetRecordPathIOs(this Slot slot)
		{
			Io io, io2;
			if (!TryGetSendAndReturnIO (slot, out io, out io2))
			{
				return null;
			}
			
			return PairComponents (io, io2);
		}

		static Domain[] GetChildDomains(this Domain domain)
		{
			return RehearsalEnvironment.OrderToolbar.GetSubDomains (domain.Address, RoutingAssignerArgs.IoStyle.Default);
		}

		static bool TryGetSendAndReturnIO(Slot slot, out Io send, out Io ret)
		{
			RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", new object[]
			{
				slot
			});
			send = (ret = null);
			//   Determine if the Slot has an IO pair expected by RehearsalMode
			var array = slot.GetChildDomains().Where (delegate (Domain domain)
			{
				// String.Contains is ordinal and case-sensitive, so only names containing "Record"
				// in exactly that casing qualify.
				return domain.Name.Contains (RecordTag);
			}).ToArray<Domain>();
			
			if (array.Length == 0)
			{
				return false;
			}
			
			// The first child naming Send is taken; if that child is not an Io, the result is null
			// even when a later match is one.
			send = (array.FirstOrDefault (delegate (Domain domain)
			{
				return domain.Name.Contains (SendTag);
			}) as Io);
			
			if (send == null)
			{
				RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", new object[]
				{
					slot
				});
				return false;
			}
			
			ret = (array.FirstOrDefault (delegate (Domain domain)
			{
				return domain.Name.Contains (ReturnTag);
			}) as Io);
			
			// On this failure send stays set, so callers must go by the return value, not by the
			// out values.
			if (ret == null)
			{
				RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", new object[]
				{
					slot
				});
				return false;
			}
			return true;
		}

		static ActionScopeMethodTree[] PairComponents(Io send, Io ret)
		{
			// DevNote: despite this being a special case for host.RecordModule it is done exactly the same as function.Record
			var inputAddresses = send.GetChildDomains().Select (delegate (Domain domain)
			{
				return domain.Address;
			}).ToArray<Address>();
			
			if (inputAddresses.Length == 0)
			{
				return null;
			}

			var outputAddresses = ret.GetChildDomains().Select(delegate (Domain domain)
			{
				return domain.Address;
			}).ToArray<Address>();
			
			if (outputAddresses.Length == 0)
			{
				return null;
			}
			// Three send children against three return children give three trees; three against
			// two throws.
			if (inputAddresses.Length != outputAddresses.Length)
			{
				throw new InvalidOperationException (string.Format ("Mismatched component counts: {0} in send whereas {1} in return.", inputAddresses.Length, outputAddresses.Length));
			}
			
			// The i-th send child is paired with the i-th return child.
			return inputAddresses.Zip (outputAddresses, delegate (Address sendAddress, Address returnAddress)
			{
				return new ActionScopeMethodTree
				{
					Output = sendAddress,
					Input = returnAddress
				};
			}).ToArray<ActionScopeMethodTree>();
		}
	}
}
