/*
 * Supplies rehearsal client settings as one shared MEF Client export. SampleRate follows the
 * console sample-rate status, and the control and function locations are fixed to local. An
 * address's sub-host is mapped to an AssignerRegularity through a static table built from
 * ConsoleRehearsalPaths.RehearsedRegularities. The injected paths object serves as the
 * rehearsal-paths specifier.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(Client))]

    public class ConsoleRehearsalClient : Client
    {
        private readonly ConsoleRehearsalPaths rehearsalPaths;

        [ImportingConstructor]
        private ConsoleRehearsalClient(ConsoleRehearsalPaths paths)
        {
            // The client subscribes before reading the current rate, so a change that happens
            // after this read still updates SampleRate.
            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;
            var result = ConsoleSampleRateStatus.Instance.SampleRate;
            SampleRate = result.Value;
            rehearsalPaths = paths;
        }

        /// <summary>
        /// The table is keyed by each rehearsed regularity's sub-host ID. ToDictionary throws if
        /// two rehearsed regularities map to the same SubHostID.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<SubHostID, AssignerRegularity>
            subHostRegularities =
                ConsoleRehearsalPaths
                    .RehearsedRegularities
                    .ToDictionary(
                        x => x.ToSubHostId(),
                        x => x);

        public override ISpecifiesRehearsalPaths
            RehearsalPathsSpecifier
        {
            get { return rehearsalPaths; }
        }

        public override AssignerRegularity
            GetRegularityFromAddress(PRIRORA.SolraLor.Address address)
        {
            SubHostID subHostId = (SubHostID)address.SubHost;
            // Any sub-host outside the table yields AssignerRegularity.None. With the table built
            // from MixerOutput and MixerInput, an address on any other sub-host reports None.
            return
                subHostRegularities.ContainsKey(subHostId) ?
                    subHostRegularities[subHostId] :
                    AssignerRegularity.None;
        }

        //These never change for anyone.
        public override AssignerControlLocation
            AssignerControlLocation
        {
            get
            {
                return AssignerControlLocation.LocalControl;
            }
        }

        public override AssignerFunctionLocation
            AssignerFunctionLocation
        {
            get
            {
                return AssignerFunctionLocation.LocalFunction;
            }
        }

        private void OnSampleRateChanged(
            object sender,
            SampleRateEventArgs e)
        {
            // The rate is read from the raising SampleRateStatus instance rather than from the
            // singleton.
            var sampleRateStatus = sender as SampleRateStatus;
            var result = sampleRateStatus.SampleRate;
            SampleRate = result.Value;
        }
    }
}
