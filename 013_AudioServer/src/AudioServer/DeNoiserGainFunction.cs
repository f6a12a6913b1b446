using System;
using System.Collections.Generic;
using System.Globalization;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// One band gain knob of the de-noiser block (AssistantSettings, CSharpSource_DeNoiserProcessor.cs): its value goes to the
    /// de-noiser process as it is, through the block's RegisterStream(band). Written from the block's calls (no file
    /// holds this knob; the block named it ServerEditor, the name of a built class of another job). No file gives its range:
    /// read from DeNoiserGain.cfg, starting at the process's own start value.
    /// </summary>
    internal class DeNoiserGainFunction : RealGenericFunction
    {
        public const string SettingsFileName = "DeNoiserGain.cfg";

        private static readonly string[] legends = { "Gain" };
        private readonly AssistantSettings owner;
        private readonly int band;

        public DeNoiserGainFunction(string name, int regular, AssignerRegularity regularity, int index, AssistantSettings owner)
            : this(ReadSettings(), name, regular, regularity, index, owner)
        {
        }

        private DeNoiserGainFunction(IReadOnlyDictionary<string, double> settings, string name, int regular, AssignerRegularity regularity, int index, AssistantSettings owner)
            : base(new RealValueEventArgs(settings["Default"]), settings["Minimum"], settings["Maximum"], double.NaN, double.NaN, false)
        {
            this.owner = owner;
            band = index;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsReal, legends, this),
                         new SnapshotStorageGenericStorage(this, owner.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.RegisterStream(band);
        }

        private static IReadOnlyDictionary<string, double> ReadSettings()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(DeNoiserGainFunction).Assembly.Location), SettingsFileName);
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
