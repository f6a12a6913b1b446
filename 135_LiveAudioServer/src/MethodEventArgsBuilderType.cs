/*
 * Describes the venue-side assigner client. It maps message addresses to rehearsal regularities,
 * reports venue control and function locations, and tracks the console sample rate. The address
 * map is built once from DockingPaneTreeBuilderType's regularity list. Rehearsal path queries go
 * to the injected DockingPaneTreeBuilderType.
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
    public class MethodEventArgsBuilderType : Client
    {
        /// <summary>
        /// Keyed by each regularity's sub host id. ToDictionary would throw during type
        /// initialization if two regularities shared a sub host.
        /// </summary>
        private static readonly Dictionary
            <SubHostID, AssignerRegularity> parentName =
                DockingPaneTreeBuilderType.CheckAction.ToDictionary
                    (ReduceBuilder, ListBookmark);

        private readonly DockingPaneTreeBuilderType lastSyncObject;

        [ImportingConstructor]
        private MethodEventArgsBuilderType(
                ConsoleSampleRateStatus parentName,
                DockingPaneTreeBuilderType lastSyncObject)
        {
            parentName.SampleRateChanged += RebuildOutline;
            // SampleRate.Value throws if the status has no rate yet, so a rate must already be
            // known when this part is created.
            SampleRate? sampleRate = parentName.SampleRate;
            base.SampleRate = sampleRate.Value;
            this.lastSyncObject = lastSyncObject;
        }

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get { return lastSyncObject; }
        }

        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            // An address whose sub host is not one of the mapped ones gives
            // AssignerRegularity.None.
            var subHostID = (SubHostID) address.SubHost;
            if (!parentName.ContainsKey(subHostID)) {
                return AssignerRegularity.None;
            }
            return parentName[subHostID];
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get { return AssignerControlLocation.Venue; }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { return AssignerFunctionLocation.Venue; }
        }

        private void RebuildOutline(object parentName, SampleRateEventArgs lastSyncObject)
        {
            // The sender is cast to SampleRateStatus, and a null rate here throws as it does in
            // the constructor.
            SampleRate? sampleRate = ((SampleRateStatus)parentName).SampleRate;
            base.SampleRate = sampleRate.Value;
        }

        private static SubHostID ReduceBuilder(AssignerRegularity parentName)
        {
            return parentName.ToSubHostId();
        }

        private static AssignerRegularity ListBookmark(AssignerRegularity parentName)
        {
            return parentName;
        }
    }
}
