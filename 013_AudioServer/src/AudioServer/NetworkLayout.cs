/*
 * Defines a single "Lock" switch that starts false, keeps its state in Monitor-section snapshots
 * and is linked across master and slave. Its UpdateHardware is empty, so a change drives no
 * hardware from here.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class NetworkLayout : BoolGenericFunction
    {
        private static readonly string[] legends = {"Lock"};

        public NetworkLayout(string name, AssignerRegularity regularity,
            int regular, int index)
            : base(BoolValueEventArgs.False)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular,
                    index, legends, this),
                new SnapshotStorageGenericStorage(this, AutoSection.Monitor),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
