/*
 * Acts as the shared client that identifies this console to the assigner. It tracks the console
 * sample rate from construction onward and returns the rehearsal paths specifier it was given. It
 * maps an address to a regularity through the sub-host ids of DirectoryTreeMethodTree's two
 * regularities, giving Other for any other sub-host.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(Client))]
    public class PluginInfoMethodTree : Client
    {
        /// <summary>
        /// Built once from the two regularities, and ToDictionary throws if two regularities map to
        /// the same sub-host id.
        /// </summary>
        private static readonly Dictionary<SubHostID, AssignerRegularity> _subHostRegularities =
            DirectoryTreeMethodTree.SelectDockingPane.ToDictionary(
                regularity => regularity.ToSubHostId(), regularity => regularity);

        private readonly DirectoryTreeMethodTree _rehearsalPathsSpecifier;

        [ImportingConstructor]
        private PluginInfoMethodTree(DirectoryTreeMethodTree rehearsalPathsSpecifier)
        {
            // Subscribing before reading the rate means a change after this point is still picked
            // up.
            ConsoleSampleRateStatus.Instance.SampleRateChanged += SampleRateChanged;

            var sampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
            
            // A console sample rate must already be known here, because Nullable.Value throws when
            // it has none.
            SampleRate = sampleRate.Value;

            _rehearsalPathsSpecifier = rehearsalPathsSpecifier;
        }

        private void SampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The new rate is read from the sender that raised the event.
            var sampleRate = (sender as SampleRateStatus).SampleRate;

            SampleRate = sampleRate.Value;
        }

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get { return _rehearsalPathsSpecifier; }
        }

        public override AssignerRegularity GetRegularityFromAddress(PRIRORA.SolraLor.Address address)
        {
            var subHostId = (SubHostID) address.SubHost;

            // Addresses whose sub-host is neither of the two LDE sub-hosts are classed as Other.
            return _subHostRegularities.ContainsKey(subHostId)
                       ? _subHostRegularities[subHostId]
                       : AssignerRegularity.Other;
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get { return AssignerControlLocation.ConsoleGui; }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { return AssignerFunctionLocation.ConsoleHardware; }
        }
    }
}
