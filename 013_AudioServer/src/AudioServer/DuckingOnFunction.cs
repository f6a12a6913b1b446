/*
 * Defines the ducker on/off switch as a boolean control that starts False. The constructor
 * registers a switch assigner under the "Duck"/"Ducker" legends, plain snapshot storage in the
 * parent's AutoSection and link-to master/slave grouping; hardware updates go to the parent's
 * ReplaceAction.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DuckingOnFunction : BoolGenericFunction
    {
        private static readonly string[] Paths = { "Duck", "Ducker" };

        private readonly ToolbarDictionary _parent;

        public DuckingOnFunction(string nameToken, AssignerRegularity regularity, 
            int regular, int instance, ToolbarDictionary parent)
            : base(BoolValueEventArgs.False)
        {
            // Set first, since SetFunctions builds the storage from _parent.AutoSection.
            _parent = parent;

            SetFunctions(
                new SwitchGenericAssignerFunction(
                    nameToken,
                    regularity, 
                    regular,
                    instance,
                    Paths,
                    this),
                new SnapshotStorageGenericStorage(this, _parent.AutoSection), 
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            _parent.ReplaceAction();
        }
    }
}
