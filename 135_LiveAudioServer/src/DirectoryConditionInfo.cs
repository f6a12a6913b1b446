/*
 * Exported as the shared MEF Client, this class hands out the rehearsal paths specifier, reports
 * local control and function locations, and maps an address's sub-host to an assigner regularity.
 * Its SampleRate is set from the console sample-rate status at construction and is then kept
 * current by the SampleRateChanged handler.
 */
namespace LiveAudioServer
{
    using PRIRORA.ConsoleIO;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(Client))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DirectoryConditionInfo : Client
    {
        readonly FormFactoryConditionInfo rehearsalPathsSpecifier;

        [ImportingConstructor]
        private DirectoryConditionInfo(
            ConsoleSampleRateStatus sampleRateStatus,
            FormFactoryConditionInfo pathsSpecifier)
        {
            sampleRateStatus.SampleRateChanged +=
                this.OnSampleRateChanged;

            // Seeds the base SampleRate so it holds the current rate before any change event
            // arrives.
            base.SampleRate = sampleRateStatus.SampleRate.Value;
            this.rehearsalPathsSpecifier = pathsSpecifier;
        }

        /// <summary>
        /// Built once from the rehearsal regularities, keyed by each one's sub-host ID;
        /// ToDictionary throws if two regularities map to the same sub-host ID.
        /// </summary>
        static readonly Dictionary<SubHostID, AssignerRegularity> subHostToRegularity =
            FormFactoryConditionInfo.RehearsalRegularities.ToDictionary(a => a.ToSubHostId(), a => a);

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get
            {
                return rehearsalPathsSpecifier;
            }
        }

        public override AssignerRegularity GetRegularityFromAddress(PRIRORA.SolraLor.Address address)
        {
            // The address's sub-host is cast to SubHostID and looked up, so any sub-host not tied
            // to Output or BasicTalkback yields Undefined.
            var activeSubHostId = (SubHostID)address.SubHost;
            if (!subHostToRegularity.ContainsKey(activeSubHostId))
                return AssignerRegularity.Undefined;

            return subHostToRegularity[activeSubHostId];
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get
            {
                return AssignerControlLocation.Local;
            }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get
            {
                return AssignerFunctionLocation.Local;
            }
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The new rate is read from the sender, which must be a SampleRateStatus or the cast
            // throws.
            base.SampleRate = ((SampleRateStatus)sender).SampleRate.Value;
        }
    }
}
