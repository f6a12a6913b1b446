using System;
using System.Collections.Generic;
using System.Globalization;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// The sub synth's LF boost knob ("SubSynthLfBoost"), in dB, stored as an offset in snapshots and grouped by
    /// relative offset between master and slave; a change sends the boost to the DSP. Its bounds and default come
    /// from the settings file SubSynthLfBoost.cfg (the config folder, else the copy beside this assembly).
    /// </summary>
    internal class TextFileInfo : RealGenericFunction
    {
        public const string SettingsFileName = "SubSynthLfBoost.cfg";

        private static readonly string[] legends = { "LFB", "LF Boost" };
        private readonly BuilderContext owner;

        public TextFileInfo(string name, AssignerRegularity regularity, int regular, int index, BuilderContext owner)
            : this(ReadSettings(), name, regularity, regular, index, owner)
        {
        }

        private TextFileInfo(IReadOnlyDictionary<string, double> settings, string name, AssignerRegularity regularity, int regular, int index, BuilderContext owner)
            : base(new RealValueEventArgs(settings["Default"]), settings["Minimum"], settings["Maximum"], double.NaN, double.NaN, false)
        {
            this.owner = owner;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsGain, legends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.ProcessTreeNode();
        }

        private static IReadOnlyDictionary<string, double> ReadSettings()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(TextFileInfo).Assembly.Location), SettingsFileName);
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
