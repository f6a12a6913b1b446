/*
 * Serves as the shared MEF Client part that maps addresses to regularities and places assigner
 * controls and functions in both regularities. It keeps the inherited SampleRate in step with the
 * console sample-rate status, reading it at construction and on each change event, and returns the
 * imported BitmapListEditorSerializer as its rehearsal-paths specifier.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (Client))]
    public class PackageEventArgsEditorSerializer : Client
    {
        private readonly BitmapListEditorSerializer mRehearsalPathsSpecifier;

        [ImportingConstructor]
        private PackageEventArgsEditorSerializer(BitmapListEditorSerializer rehearsalPathsSpecifier)
        {
            ((ConsoleSampleRateStatus.Instance as SampleRateStatus)).SampleRateChanged += OnConsoleSampleRateChanged;
            // A known console rate is needed at construction, because Value throws on an empty
            // Nullable.
            SampleRate = (ConsoleSampleRateStatus.Instance as SampleRateStatus).SampleRate.Value;

            mRehearsalPathsSpecifier = rehearsalPathsSpecifier;
        }

        /// <summary>
        /// Built from the same Input and Output regularities the specifier uses and keyed by their
        /// sub-host IDs; ToDictionary throws if two regularities share an ID.
        /// </summary>
        private static readonly Dictionary<SubHostID, AssignerRegularity> SubHostToRegularity = BitmapListEditorSerializer.LoadMenu.ToDictionary(regularity => regularity.ToSubHostId(), regularity => regularity);

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get { return mRehearsalPathsSpecifier; } 
        }

        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            var subHostId = (SubHostID) address.SubHost;
            // Any sub-host not in that map falls back to Other.
            if (!SubHostToRegularity.ContainsKey(subHostId))
                return AssignerRegularity.Other;

            return SubHostToRegularity[subHostId];
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get { return AssignerControlLocation.BothRegularities; }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { return AssignerFunctionLocation.BothRegularities; }
        }

        private void OnConsoleSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            SampleRate = (sender as SampleRateStatus).SampleRate.Value;
        }
    }
}
