/*
 * Supplies the server's Client configuration as one shared MEF part. It hands out the injected
 * rehearsal-path specifier and maps an address to an assigner regularity through a static table
 * built from MemoryConverterConditionSet.RehearsalPathRegularities. It reports fixed assigner
 * locations and keeps SampleRate in step with the console's sample-rate status. The constructor
 * subscribes to sample-rate changes before reading the current rate, so SampleRate holds a value
 * from construction on and follows each later change through OnSampleRateChanged.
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
    public class BookmarkHelperConditionSet : Client
    {
        private readonly MemoryConverterConditionSet _rehearsalPaths;

        [ImportingConstructor]
        private BookmarkHelperConditionSet(MemoryConverterConditionSet rehearsalPaths)
        {
            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;
            SampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            _rehearsalPaths = rehearsalPaths;
        }

        /// <summary>
        /// Built once per type and keyed by each regularity's ToSubHostId; ToDictionary throws if
        /// two regularities give the same sub-host id.
        /// </summary>
        private static readonly Dictionary<SubHostID, AssignerRegularity> _regularityBySubHost =
         MemoryConverterConditionSet.RehearsalPathRegularities.ToDictionary(regularity => regularity.ToSubHostId(), regularity => regularity);

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get { return _rehearsalPaths; }
        }

        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            // Any sub-host id missing from the table yields AssignerRegularity.None instead of a
            // lookup exception.
            var subHostID = (SubHostID) address.SubHost;
            if(!_regularityBySubHost.ContainsKey(subHostID))
                return AssignerRegularity.None;

            return _regularityBySubHost[subHostID];
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get { return AssignerControlLocation.Right_Kensington_Pro; }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { return AssignerFunctionLocation.Right_Kensington_Pro; }
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // Reads the rate from the sender, cast to SampleRateStatus, rather than from the event
            // arguments.
            SampleRate = ((SampleRateStatus) sender).SampleRate.Value;
        }
    }
}
