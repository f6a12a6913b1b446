using System;
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// The automation rollback threshold, in frames: a backward timecode step larger than it counts as a
    /// rollback. Its bounds and default come from the settings file RollbackThreshold.cfg (the config
    /// folder, else the copy beside this assembly); listeners are told of every change.
    /// </summary>
    internal class StoreLayout : IntRealGenericFunction
    {
        public const string SettingsFileName = "RollbackThreshold.cfg";

        public StoreLayout(string functionName, AssignerRegularity regularity, int regular, int index, string[] legends)
            : this(ReadSettings(), functionName, regularity, regular, index, legends)
        {
        }

        private StoreLayout(IReadOnlyDictionary<string, int> settings, string functionName, AssignerRegularity regularity, int regular, int index, string[] legends)
            : base(new RealValueEventArgs(settings["Default"]), settings["Minimum"], settings["Maximum"], double.NaN, double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index, DisplayAs.DisplayAsInt, legends, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.DynamicAutomation),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// The threshold has changed; listeners read CurrentIntValue.
        /// </summary>
        public event EventHandler activeLogAndreasonCount;

        protected override void UpdateHardware()
        {
            activeLogAndreasonCount?.Invoke(this, EventArgs.Empty);
        }

        private static IReadOnlyDictionary<string, int> ReadSettings()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(StoreLayout).Assembly.Location), SettingsFileName);
            if (SystemFilePaths.ProductFileStructureKnown && System.IO.File.Exists(System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName)))
            {
                path = System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
            }
            var settings = new Dictionary<string, int>();
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length == 2)
                {
                    settings[setting[0].Trim()] = int.Parse(setting[1].Trim());
                }
            }
            return settings;
        }
    }
}
