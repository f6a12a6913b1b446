/*
 * Acts as a remote assigner client whose sample rate mirrors the console sample rate. Its
 * address-to-regularity lookup covers only the regularities displayed by
 * StubContextDirectoryManager, which also serves as its rehearsal paths specifier.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioServer.IO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace LiveAudioServer
    {
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (Client))]
    public class DiskLayoutDirectoryManager : Client
        {
        private readonly StubContextDirectoryManager RehearseSpecifier;

        [ImportingConstructor]
        private DiskLayoutDirectoryManager (StubContextDirectoryManager rehearseSpecifier)
            {
            // The handler is attached before the initial read, so a change raised after this point
            // is not missed. The console sample rate must be known here, since reading Value of an
            // empty nullable throws.
            ConsoleSampleRateStatus.Instance.SampleRateChanged += this.HandleConsoleSampleRateStatusSampleRateChanged;
            this.SampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            this.RehearseSpecifier = rehearseSpecifier;
            }

        /// <summary>
        /// Keys are the sub-host IDs of the displayed regularities; two of them sharing a sub-host
        /// ID would make ToDictionary throw during type initialization.
        /// </summary>
        private static readonly Dictionary<SubHostID, AssignerRegularity> SubHostIdForClass = StubContextDirectoryManager.DisplayedRegularities.ToDictionary (
            regularity => regularity.ToSubHostId(),
            regularity => regularity);

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier => this.RehearseSpecifier;

        public override AssignerRegularity GetRegularityFromAddress (Address address)
            {
            var subHostId = (SubHostID)address.SubHost;
            // Sub-hosts outside the displayed regularities map to Unknown instead of throwing.
            return !SubHostIdForClass.ContainsKey (subHostId)
                       ? AssignerRegularity.Unknown
                       : SubHostIdForClass[subHostId];
            }

        public override AssignerControlLocation AssignerControlLocation => AssignerControlLocation.Remote;

        public override AssignerFunctionLocation AssignerFunctionLocation => AssignerFunctionLocation.Remote;

        private void HandleConsoleSampleRateStatusSampleRateChanged (object sender, SampleRateEventArgs e)
            {
            this.SampleRate = ((SampleRateStatus)sender).SampleRate.Value;
            }
        }
    }
