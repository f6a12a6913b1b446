using System.Collections.Generic;
using System.Globalization;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    // The rest of the reverb degen block's (ContextInvoker's) knob classes of ReverbFunctions.cs: the owning block
    // each knob calls back into, and the pre-delay's bounds, which no file of this version gives (its default is
    // 1000 ms), read from the settings file ReverbDegenPreDelay.cfg (the config folder, else the copy beside this
    // assembly).
    partial class SelectionLoader
    {
        public const string SettingsFileName = "ReverbDegenPreDelay.cfg";

        private static readonly IReadOnlyDictionary<string, double> settings = ReadSettings();
        private static readonly double MinPreDelay = settings["Minimum"];
        private static readonly double MaxPreDelay = settings["Maximum"];

        private ContextInvoker controlArgument;

        private static IReadOnlyDictionary<string, double> ReadSettings()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(SelectionLoader).Assembly.Location), SettingsFileName);
            if (SystemFilePaths.ProductFileStructureKnown && System.IO.File.Exists(System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName)))
            {
                path = System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
            }
            var values = new Dictionary<string, double>();
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length == 2)
                {
                    values[setting[0].Trim()] = double.Parse(setting[1].Trim(), CultureInfo.InvariantCulture);
                }
            }
            return values;
        }
    }

    partial class ConnectionLoader
    {
        private ContextInvoker controlArgument;
    }

    partial class StubInvoker
    {
        private ContextInvoker controlArgument;
    }

    partial class MenuItemOptions
    {
        private ContextInvoker controlArgument;
    }

    partial class OutlineService
    {
        private ContextInvoker controlArgument;
    }
}
