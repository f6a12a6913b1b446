/*
 * Describes this audio-server client. Both the assigner control location and the function location
 * are central, the rehearsal paths come from ContextSiteDatabaseEditor, and SampleRate is kept in
 * step with the console sample rate. Addresses map to regularities through a static reverse lookup
 * built from the same rehearsal regularity array.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(Client))]
	public class DomainDesignerDatabaseEditor : Client
	{
		/// <summary>
		/// The lookup is keyed by each regularity's sub-host ID. ToDictionary throws during type
		/// initialization if two regularities share an ID.
		/// </summary>
		private static readonly Dictionary<SubHostID, AssignerRegularity>
			_regularitiesBySubHostId = ContextSiteDatabaseEditor.BatchBuildMemory.ToDictionary (r => r.ToSubHostId (), r => r);

		private readonly ContextSiteDatabaseEditor
			_rehearsalPathsSpecifier;

		[ImportingConstructor]
		private DomainDesignerDatabaseEditor (
			ContextSiteDatabaseEditor rehearsalPathsSpecifier)
		{
			// Subscribing before the first read means a later rate change is still applied. The
			// read relies on the console rate having a value.
			ConsoleSampleRateStatus.Instance.SampleRateChanged += SetSrtsCounterToSampleRate;
			// ReSharper disable once PossibleInvalidOperationException
			SampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
			_rehearsalPathsSpecifier = rehearsalPathsSpecifier;
		}

		public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier { get { return _rehearsalPathsSpecifier; } }

		public override AssignerRegularity GetRegularityFromAddress (Address address)
		{
			var subHostId = (SubHostID) address.SubHost;
			// A sub-host with no listed regularity gives AssignerRegularity.None rather than
			// throwing.
			return
				!_regularitiesBySubHostId.ContainsKey (subHostId)
				?
					AssignerRegularity.None
				:
					_regularitiesBySubHostId [subHostId];
		}

		public override AssignerControlLocation AssignerControlLocation { get { return AssignerControlLocation.Central; } }

		public override AssignerFunctionLocation AssignerFunctionLocation { get { return AssignerFunctionLocation.Central; } }

		private void SetSrtsCounterToSampleRate (object sender, SampleRateEventArgs e)
		{
			var newRate = ((SampleRateStatus) sender).SampleRate;
			// ReSharper disable once PossibleInvalidOperationException
			SampleRate = newRate.Value;
		}
	}
}
