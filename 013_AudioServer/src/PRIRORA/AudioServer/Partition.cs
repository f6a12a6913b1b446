using System.Collections.Generic;
using System.Globalization;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    /// <summary>
    /// The classic phaser's poles knob ("PhaserClassicPoles"), the number of all-pass stages, stored in snapshots and
    /// grouped master to slave; a change sends the poles to the DSP. Its bounds and default come from the settings
    /// file PhaserClassicPoles.cfg (the config folder, else the copy beside this assembly).
    /// </summary>
    internal class Partition : RealGenericFunction
    {
        public const string SettingsFileName = "PhaserClassicPoles.cfg";

        private static readonly string[] legends = { "Pls", "Poles" };
        private readonly PhaserClassicProcessingBlock owner;

        public Partition(string name, int regular, AssignerRegularity regularity, int index, PhaserClassicProcessingBlock owner)
            : this(ReadSettings(), name, regular, regularity, index, owner)
        {
        }

        private Partition(IReadOnlyDictionary<string, double> settings, string name, int regular, AssignerRegularity regularity, int index, PhaserClassicProcessingBlock owner)
            : base(new RealValueEventArgs(settings["Default"]), settings["Minimum"], settings["Maximum"], double.NaN, double.NaN, false)
        {
            this.owner = owner;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsInt, legends, this),
                         new SnapshotStorageGenericStorage(this, owner.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.UpdatePoles();
        }

        private static IReadOnlyDictionary<string, double> ReadSettings()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Partition).Assembly.Location), SettingsFileName);
            if (SystemFilePaths.ProductFileStructureKnown && System.IO.File.Exists(System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName)))
            {
                path = System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
            }
            var settings = new Dictionary<string, double>();
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length == 2)
                {
                    settings[setting[0].Trim()] = double.Parse(setting[1].Trim(), CultureInfo.InvariantCulture);
                }
            }
            return settings;
        }
    }
}
