/*
 * Acts as the shared rehearsal-mode Client. It keeps SampleRate in step with the console's sample
 * rate status and maps addresses to assigner regularities. It also hands out
 * RehearsalPathsProvider as the rehearsal path specifier. SampleRate is read once in the
 * constructor and refreshed on every SampleRateChanged. Regularity lookup uses a static dictionary
 * built from RehearsalPathsProvider.RehearsalRegularities and keyed by each regularity's sub-host
 * id.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.IODevice;

namespace LiveAudioServer {
    [Export(typeof(Client))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RehearsalClient : Client {
        private readonly RehearsalPathsProvider _rehearsalPathsProvider;

        [ImportingConstructor]
        private RehearsalClient(
            ConsoleSampleRateStatus consoleSampleRateStatus,
            RehearsalPathsProvider rehearsalPathsProvider) {
            // Subscribing before the initial read means a change raised after the read still
            // updates SampleRate.
            consoleSampleRateStatus.SampleRateChanged +=
                OnSampleRateChanged;

            SampleRate =
                consoleSampleRateStatus.SampleRate.Value;

            _rehearsalPathsProvider = rehearsalPathsProvider;
        }

        /// <summary>
        /// ToDictionary throws ArgumentException if two rehearsal regularities convert to the same
        /// SubHostID, so each listed regularity needs a distinct sub-host.
        /// </summary>
        private static readonly
            Dictionary<SubHostID, AssignerRegularity>
            RegularitiesBySubHost =
                RehearsalPathsProvider.RehearsalRegularities.ToDictionary(
                    rId => rId.ToSubHostId(),
                    rId => rId);

        public override ISpecifiesRehearsalPaths
            RehearsalPathsSpecifier {
            get { return _rehearsalPathsProvider; }
        }

        /// <summary>
        /// Example: an address whose sub-host converts to DanteIO's sub-host id yields DanteIO. A
        /// sub-host that is not in the dictionary yields None rather than throwing.
        /// </summary>
        public override AssignerRegularity
            GetRegularityFromAddress(Address address) {
            var subHostId =
                (SubHostID)address.SubHost;

            return
                RegularitiesBySubHost
                    .ContainsKey(subHostId) ?
                       RegularitiesBySubHost[subHostId] :
                           AssignerRegularity.None;
        }

        /// <summary>
        /// Assigner controls and functions are both reported with location Both.
        /// </summary>
        public override AssignerControlLocation
            AssignerControlLocation {
            get { return AssignerControlLocation.Both; }
        }

        public override AssignerFunctionLocation
            AssignerFunctionLocation {
            get { return AssignerFunctionLocation.Both; }
        }

        /// <summary>
        /// The sender must be a ConsoleSampleRateStatus, because the new rate is read from it
        /// rather than from the event arguments.
        /// </summary>
        private void OnSampleRateChanged(
            object consoleSampleRateStatus, SampleRateEventArgs sampleRateArgs) {
            SampleRate =
                ((ConsoleSampleRateStatus)consoleSampleRateStatus).SampleRate
                    .Value;
        }
    }
}
