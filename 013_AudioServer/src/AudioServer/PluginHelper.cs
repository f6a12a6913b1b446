/*
 * Adds preset-recall legends to a BookmarkTable and turns each integer input into a memory change.
 * The received number goes straight to outputMap.ChangeMemory with the parentLock attribute, with
 * no range check in this class.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.TempestUtils.ShowConfigurator_Ex;

namespace AudioServer
{
    internal class PluginHelper : BookmarkTable
    {
        private static readonly string[] legends = { "Rcl", "Preset Recall", "Input Order Preset Recall" };

        public PluginHelper(string name, AssignerRegularity regularity, int channel, int slot,
                              DomainType.ImageSettings settings, int count)
            : base(name, regularity, channel, slot, settings, count)
        {
            AddLegends(legends);
        }

        protected override void IntInput(IntValueEventArgs e)
        {
            int preset = e.IntValue;

            outputMap.ChangeMemory(DomainType.StoreAttribute.parentLock, preset);
        }
    }
}
