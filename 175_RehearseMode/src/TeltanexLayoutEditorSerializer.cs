/*
 * Finds a slot's recording send and return domains and pairs their children by position into
 * output/input records for the editor pool. UncheckStream is the entry point.
 * GetPathSendAndReturnIO locates the two Io domains by name, and PairComponents then zips their
 * recording sub-domain addresses. A null result means the slot has nothing to pair.
 * ActionInfoEditorSerializer supplies an empty rehearsal-path specification.
 */
namespace RehearseMode
{
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;
	using System;
	using System.Linq;
	
	
	internal static class TeltanexLayoutEditorSerializer
	{
		
		private const string RecordName = "Record";
		
		private const string SendName = "Send";
		
		private const string ReturnName = "Return";
		
		public static XmlFileScopeEditorSerializer[] UncheckStream(this Slot parentUri)
		{
			Io send;
			Io ret;
			if ((TeltanexLayoutEditorSerializer.GetPathSendAndReturnIO(parentUri, out send, out ret) == false))
			{
				return null;
			}
			return TeltanexLayoutEditorSerializer.PairComponents(send, ret);
		}
		
		private static Domain[] GetRecordingSubDomains(this Domain domain)
		{
			return RehearsalEnvironment.ViewServer.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Recording, Signals.None);
		}
		
		private static bool GetPathSendAndReturnIO(Slot slot, out Io send, out Io ret)
		{
			RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", slot);
			send = null;
			ret = null;
			// Only recording sub-domains whose names contain "Record" are candidates, and matching
			// is a substring test, so one name can satisfy both the Record and Send checks.
			Domain[] recordDomains = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(slot.GetRecordingSubDomains(), domain => domain.Name.Contains(TeltanexLayoutEditorSerializer.RecordName)));
			if ((recordDomains.Length == 0))
			{
				return false;
			}
			// Takes the first candidate whose name contains "Send"; if that first match is not an
			// Io, the result is null and the method returns false rather than trying later
			// matches.
			send = (System.Linq.Enumerable.FirstOrDefault(recordDomains, domain => domain.Name.Contains(TeltanexLayoutEditorSerializer.SendName)) as Io);
			if ((send == null))
			{
				RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", slot);
				return false;
			}
			ret = (System.Linq.Enumerable.FirstOrDefault(recordDomains, domain => domain.Name.Contains(TeltanexLayoutEditorSerializer.ReturnName)) as Io);
			if ((ret == null))
			{
				RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", slot);
				return false;
			}
			return true;
		}
		
		private static XmlFileScopeEditorSerializer[] PairComponents(Io send, Io ret)
		{
			Address[] sendAddresses = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(send.GetRecordingSubDomains(), domain => domain.Address));
			if ((sendAddresses.Length == 0))
			{
				return null;
			}
			Address[] returnAddresses = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(ret.GetRecordingSubDomains(), domain => domain.Address));
			if ((returnAddresses.Length == 0))
			{
				return null;
			}
			// Both sides must have equal counts: 2 sends and 2 returns give two pairs, while 2 and
			// 3 throw. An empty side returns null before this check.
			if ((sendAddresses.Length != returnAddresses.Length))
			{
				throw new System.InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));
			}
			// Send addresses become Output and return addresses become Input, matched by index.
			return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Zip(sendAddresses, returnAddresses, (sendAddress, returnAddress) => new XmlFileScopeEditorSerializer() {
					Output = sendAddress,
					Input = returnAddress,
				}));
		}
	}
	
	/// <summary>
	/// Specification with no regularities and no displayed regulars, so a
	/// SolutionProviderEditorSerializer built on it configures nothing. Asking it for a sub-host
	/// throws NotSupportedException, and derived types must supply the DisplayedRegularsChanged
	/// event.
	/// </summary>
	internal abstract class ActionInfoEditorSerializer : ISpecifiesRehearsalPaths
	{
		
		public abstract event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;
		
		protected ActionInfoEditorSerializer()
		{
		}
		
		public System.Collections.Generic.IEnumerable<AssignerRegularity> Regularities
		{
			get
			{
				yield break;
			}
		}
		
		public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
		{
			throw new NotSupportedException();
		}
		
		public System.Collections.Generic.IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
		{
			yield break;
		}
	}
}
