/*
 * Rehearse Mode client that maps an address's sub-host to a regularity through a table built from
 * MenuQueueDriveConverter.CleanAspect. It reports the exclusive Generic BulkIO location for both
 * control and functions. It keeps SampleRate matching the console's sample-rate status, reading it
 * once at construction and again on every change event.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.ConsoleIO;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    /// <summary>
    /// Live Rehearse Mode Client that enables only specific tagged Rehearse Mode Regularity
    /// </summary>
    public class LineListDriveConverter : RehearseModeClient
    {
        /// <summary>
        /// Built once per type. Each regularity is keyed by its sub-host id, and ToDictionary
        /// throws if two regularities give the same id.
        /// </summary>
        private static readonly Dictionary<SubHostID, AssignerRegularity> RegularityBySubHost =
        MenuQueueDriveConverter.CleanAspect.ToDictionary(
            regularity => regularity.ToSubHostId(),
            regularity => regularity);

        private readonly MenuQueueDriveConverter rehearsalPathsSpecifier;

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get
            {
                return this.rehearsalPathsSpecifier;
            }
        }

        public LineListDriveConverter()
        {
            // The handler is attached before the first read, so a change made after that read
            // still updates SampleRate.
            ConsoleSampleRateStatus.Instance.SampleRateChanged += this.OnSampleRateChanged;
            var sampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
            this.SampleRate = sampleRate.Value;
            this.rehearsalPathsSpecifier = new MenuQueueDriveConverter();
        }

        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            // A sub-host missing from the table maps to NotRegular instead of throwing.
            var subHostId = (SubHostID)address.SubHost;
            if (!RegularityBySubHost.ContainsKey(subHostId))
            {
                return AssignerRegularity.NotRegular;
            }

            return RegularityBySubHost[subHostId];
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get
            {
                return AssignerControlLocation.ExclusiveGenericBulkIo;
            }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get
            {
                return AssignerFunctionLocation.ExclusiveGenericBulkIo;
            }
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The rate is read from the sender, so the cast throws if the event comes from
            // anything other than ConsoleSampleRateStatus.
            var sampleRate = ((ConsoleSampleRateStatus)sender).SampleRate;
            this.SampleRate = sampleRate.Value;
        }
    }
}
