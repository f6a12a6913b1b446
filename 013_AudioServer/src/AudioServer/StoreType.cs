/*
 * Exposes a "Duck"/"Ducker" switch that starts off, kept in the PluginSettings snapshot section
 * with master/slave linking; a hardware update calls ToggleForm on those settings.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class StoreType : BoolGenericFunction
    {
        private readonly PluginSettings storeParser;
        private static readonly string[] _callingProc = {"Duck", "Ducker"};

        public StoreType(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, PluginSettings valuesPosition)
            : base(BoolValueEventArgs.False, false)
        {
            // Assigned first because the snapshot storage built in SetFunctions reads
            // storeParser.AutoSection.
            this.storeParser = valuesPosition;
            base.SetFunctions(
                new SwitchGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection, _callingProc, this),
                new SnapshotStorageGenericStorage(this, storeParser.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            storeParser.ToggleForm();
        }
    }
}
