/*
 * Exposes a "Loop" switch that starts off, kept in snapshot storage in the MenuList's section and
 * linked through master/slave grouping; a hardware update calls ResolveTextFile on that MenuList.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class NetworkConverter : BoolGenericFunction
    {
        private readonly MenuList menuList;
        private static readonly string[] _callingProc = {"Loop"};

        public NetworkConverter(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, MenuList valuesPosition)
            : base(BoolValueEventArgs.False, false)
        {
            // Set before SetFunctions because the snapshot storage is built from
            // menuList.AutoSection.
            this.menuList = valuesPosition;
            base.SetFunctions(
                new SwitchGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection, _callingProc, this),
                new SnapshotStorageGenericStorage(this, menuList.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            menuList.ResolveTextFile();
        }
    }
}
