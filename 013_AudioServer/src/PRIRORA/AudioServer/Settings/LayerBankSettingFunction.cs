/*
 * Layer and bank setting kept in snapshots. Each instance pairs a LayerBankGenericAssignerFunction
 * with snapshot storage in the Layers section and no grouping, then adds that storage to the
 * MenuItemType singleton. The static constructor registers an upgrader for items stored as
 * "LayerBankSetting" at per-console regularity, once, before the first instance is built.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Settings
{
    public class LayerBankSettingFunction : LayerBankGenericFunction
    {
        private static readonly string[] DefaultLegends = {"Layr"};

        static LayerBankSettingFunction()
        {
            SnapshotStorageGenericStorage.RegisterUpgrader(
                new SnapshotStorageGenericStorageUpgrader<global::AudioServer.TemplateContext>(),
                "LayerBankSetting", AssignerRegularity.PerConsole);
        }

        public LayerBankSettingFunction(string name, AssignerRegularity regularity, int regular, int index,
            LayerBankEventArgs initValue, string[] legends = null)
            : base(initValue)
        {
            SetFunctions(
                new LayerBankGenericAssignerFunction(name, regularity, regular, index, legends ?? DefaultLegends, this),
                new SnapshotStorageGenericStorage(this, AutoSection.Layers, null),
                new NoGenericGrouping(this));
            Singleton<global::AudioServer.MenuItemType>.Instance.Add(GenericStorage as SnapshotStorageGenericStorage);
        }

        /// <summary>
        /// Empty: a change has no hardware effect of its own.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
