/*
 * Exported as the shared Client, it reports fixed assigner control and function locations and
 * hands out the injected PackageSerializerGroupAttribute as its rehearsal paths specifier. It also
 * keeps the base SampleRate in step with the console sample-rate status singleton.
 * GetRegularityFromAddress maps an address's sub-host back to one of the applicable regularities.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using ConsoleIO = PRIRORA.ConsoleIO;
using IODevice = PRIRORA.IODevice;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	[Export(typeof(Client))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class ProcessSetGroupAttribute : Client
	{
		private readonly PackageSerializerGroupAttribute m_RehearsalPathsSpecifier;

		/// <summary>
		/// ToDictionary throws if two applicable regularities share a sub-host id, and that would
		/// fail type initialization.
		/// </summary>
		private static readonly Dictionary<SubHostID, NetworkTypes.AssignerRegularity> sm_RegularityLookup =
			PackageSerializerGroupAttribute.ApplicableRegularities.ToDictionary(regularity => regularity.ToSubHostId(), regularity => regularity);

		[ImportingConstructor]
		private ProcessSetGroupAttribute(PackageSerializerGroupAttribute rehearsalPathsSpecifier)
		{
			// The handler is subscribed before the current rate is read, so a change in between is
			// still applied and the latest value wins.
			ConsoleIO.ConsoleSampleRateStatus.Instance.SampleRateChanged += HandleSampleRateStatusSampleRateChanged;
			SampleRate = ConsoleIO.ConsoleSampleRateStatus.Instance.SampleRate.Value;

			m_RehearsalPathsSpecifier = rehearsalPathsSpecifier;
		}

		public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
		{
			get { return m_RehearsalPathsSpecifier; }
		}

		public override NetworkTypes.AssignerRegularity GetRegularityFromAddress(Address address)
		{
			var subhost = (SubHostID)(address.SubHost);
			// A sub-host outside the table gives UnknownRegularity instead of throwing.
			if (!sm_RegularityLookup.ContainsKey(subhost))
			{
				return NetworkTypes.AssignerRegularity.UnknownRegularity;
			}

			return sm_RegularityLookup[subhost];
		}

		public override NetworkTypes.AssignerControlLocation AssignerControlLocation
		{
			get { return NetworkTypes.AssignerControlLocation.Both; }
		}

		public override NetworkTypes.AssignerFunctionLocation AssignerFunctionLocation
		{
			get { return NetworkTypes.AssignerFunctionLocation.BlacklightControllerAssignerFunctionLocation; }
		}

		private void HandleSampleRateStatusSampleRateChanged(object sender, IODevice.SampleRateEventArgs e)
		{
			var sampleRate = ((IODevice.SampleRateStatus) sender).SampleRate;
			SampleRate = sampleRate.Value;
		}
	}
}
