using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
	internal static class SlotRecordIoExtensions
	{
		private const string recordIdentifier = "Record";
		private const string sendIdentifier = "Send";
		private const string returnIdentifier = "Return";

		/// <summary>
		/// Find the record send and return panes on the slot.
		/// Return an assignment for rehearse mode based on those.
		/// </summary>
		/// <returns>null on failure.</returns>
		[CanBeNull]
		public static StreamHelperSymbolSite[] GetRehearsalAssignments([NotNull] this Slot slot)
		{
			if (!GetPathSendAndReturnIO(slot, out var sendIo, out var returnIo)) return null;
			return ZipSendAndReturnComponents(sendIo, returnIo);
		}

		/// <summary>
		/// Get the sub-domains of the given domain.
		/// </summary>
		/// <param name="domain"></param>
		/// <returns></returns>
		[NotNull]
		private static Domain[] GetChildDomains([NotNull] this Domain domain)
		{
			return RehearsalEnvironment.ChangeCommand.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Normal, Signals.None);
		}

		/// <summary>
		/// Find "Record Send" and "Record Return" on the Slot
		/// </summary>
		/// <param name="slot">the slot to analyze</param>
		/// <param name="sendIo">set to the send pane on exit</param>
		/// <param name="returnIo">set to the return pane on exit</param>
		/// <returns></returns>
		private static bool GetPathSendAndReturnIO(Slot slot, out Io sendIo, out Io returnIo)
		{
			RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
			"GetPathSendAndReturnIO(\"{0}\").", slot);

			sendIo = returnIo = null;
			// Only child domains whose names contain "Record" are searched; if several contain
			// "Send" or "Return", the first one is taken.
			var subDomains = slot.GetChildDomains().Where(d => d.Name.Contains(recordIdentifier)).ToArray();
			if (subDomains.Length == 0) return false;
			// A matching domain that is not an Io counts as missing.
			sendIo = subDomains.FirstOrDefault(d => d.Name.Contains(sendIdentifier)) as Io;
			if (sendIo == null)
			{
				RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
					"GetPathSendAndReturnIO(\"{0}\") path has no record send.", slot);
				return false;
			}
			returnIo = subDomains.FirstOrDefault(d => d.Name.Contains(returnIdentifier)) as Io;
			if (returnIo == null)
			{
				RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
					"GetPathSendAndReturnIO(\"{0}\") path has no record return.", slot);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Get all the IO components from the send and return panes and zip them into
		/// a list of assignments.
		/// </summary>
		/// <param name="sendIo">the send io pane</param>
		/// <param name="returnIo">the return io pane</param>
		/// <returns></returns>
		private static StreamHelperSymbolSite[] ZipSendAndReturnComponents(Io sendIo, Io returnIo)
		{
			var sendAddresses = sendIo.GetChildDomains().Select(d => d.Address).ToArray();
			// An empty send or return pane yields null, so the caller skips the pane instead of
			// throwing.
			if (sendAddresses.Length == 0) return null;
			var returnAddresses = returnIo.GetChildDomains().Select(d => d.Address).ToArray();
			if (returnAddresses.Length == 0) return null;
			// A count mismatch throws and is not treated as a skip, because zipping would pair the
			// wrong components.
			if (sendAddresses.Length != returnAddresses.Length)
				throw new System.InvalidOperationException($"Mismatched component counts: {sendAddresses.Length} in send whereas {returnAddresses.Length} in return.");
			// The send feeds the helper's output and the return feeds its input.
			return sendAddresses.Zip(returnAddresses, (send, ret) => new StreamHelperSymbolSite { Output = send, Input = ret }).ToArray();
		}
	}
}
