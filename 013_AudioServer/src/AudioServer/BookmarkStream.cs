/*
 * A boolean generic function, false by default, whose assigner is a switch labelled "EDIT". Its
 * value is stored in snapshots of the scope's AutoSection, and it takes part in master/slave
 * grouping. When the hardware has to be updated, it calls EditPath on the scope.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class BookmarkStream : BoolGenericFunction
    {
        private readonly SolutionScope _scope;
        private static readonly string[] Legends = {"EDIT"};
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public BookmarkStream(string name, AssignerRegularity regularity, int index, int subIndex,
            SolutionScope scope)
            : base(DefaultValue, false)
        {
            _scope = scope;
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, index, subIndex,
                    Legends, this),
                new SnapshotStorageGenericStorage(this, _scope.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // No value is passed to the scope here; EditPath is called with no arguments.
            _scope.EditPath();
        }
    }
}
