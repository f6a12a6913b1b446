/*
 * Auto solo switch for a PathTree: a bool starting false, stored in the showfile as a solo bus
 * assignment item rather than in a snapshot, with no grouping, whose hardware update asks the tree
 * to run ResolveAssistant.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class NetworkFactory : BoolGenericFunction
    {
        private readonly PathTree pathTree;
        private static readonly string[] legends = { "AuSo", "Auto Solo" };
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        public NetworkFactory(string name, AssignerRegularity regularity, int regular, int index, PathTree pathTree)
            : base(defaultValue)
        {
            this.pathTree = pathTree;
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, legends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.SoloBusAssignment),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            pathTree.ResolveAssistant();
        }
    }
}
