/*
 * A boolean setting whose behaviour comes entirely from three collaborators attached at
 * construction. The switch assigner carries the given name, indexes and legends. The snapshot
 * storage is bound to the processing block's auto section, and the master/slave grouping is
 * link-based.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ActivityQueue : BoolSettingFunction
    {
        public ActivityQueue( string name, AssignerRegularity regularity, int firstIndex, int secondIndex, string[] legends, ProcessingBlock block, BoolValueEventArgs initialValue, IntercancelSet intercancelSet = null)
            : base(initialValue, intercancelSet)
        {
            // Each collaborator receives this instance, so switch presses, snapshot recalls and
            // grouping all act on the same boolean value.
            SetFunctions(  new SwitchGenericAssignerFunction ( name , regularity , firstIndex , secondIndex , legends , this )
                         , new SnapshotStorageGenericStorage ( this , block.AutoSection )
                         , new LinkToMasterSlaveGenericGrouping ( this ) ) ;
        }
    }
}
