using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// The OSC parameter layout table of the OSC parameter lookup (PartitionProvider): for a device type,
    /// layout, parameter type and function index, the device parameter id with its legend and colour, and
    /// back from a device type and parameter id to the function index. No file of this version gives the
    /// table: it is read from SettingsFileName.
    /// </summary>
    internal static class PackageHelper
    {
        /// <summary>
        /// One "device type, layout, parameter type, function index = protocol.field, legend, colour" a line
        /// (the id is a static field of a protocol class of PRIRORA.OscControl.Assigner, e.g.
        /// LisaOscProtocol.SetChanPanReal; the colour may be left out); '#' starts a comment.
        /// </summary>
        public const string SettingsFileName = "PackageHelper.cfg";

        private static Dictionary<ActivatorDictionary, DockingPaneInfo> parameters;
        private static Dictionary<DockingPaneInfo, int> functionIndices;

        /// <summary>
        /// The settings file in the config folder (SystemFilePaths.ConfigFileDir), else the copy that ships
        /// beside this assembly.
        /// </summary>
        public static string SettingsFilePath
        {
            get
            {
                if (SystemFilePaths.ProductFileStructureKnown)
                {
                    string configured = System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
                    if (System.IO.File.Exists(configured))
                    {
                        return configured;
                    }
                }
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(PackageHelper).Assembly.Location), SettingsFileName);
            }
        }

        /// <summary>
        /// The parameter with its legend and colour at a layout slot, or null when the table has none.
        /// </summary>
        internal static DockingPaneInfo DisposeStream(ActivatorDictionary key)
        {
            Load();
            DockingPaneInfo paneInfo;
            return parameters.TryGetValue(key, out paneInfo) ? paneInfo : null;
        }

        /// <summary>
        /// The function index of a device type's parameter (only the device type and id are compared).
        /// </summary>
        internal static bool BatchBuildEmulator(DockingPaneInfo paneInfo, out int functionIndex)
        {
            Load();
            return functionIndices.TryGetValue(paneInfo, out functionIndex);
        }

        private static void Load()
        {
            if (parameters != null)
            {
                return;
            }

            var table = new Dictionary<ActivatorDictionary, DockingPaneInfo>();
            var indices = new Dictionary<DockingPaneInfo, int>();
            foreach (string line in System.IO.File.ReadAllLines(SettingsFilePath))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length != 2)
                {
                    continue;
                }

                string[] slot = setting[0].Split(',').Select(field => field.Trim()).ToArray();
                string[] entry = setting[1].Split(',').Select(field => field.Trim()).ToArray();
                var deviceType = (OscDeviceType)Enum.Parse(typeof(OscDeviceType), slot[0]);
                var parameterType = (ParameterType)Enum.Parse(typeof(ParameterType), slot[2]);
                int functionIndex = int.Parse(slot[3]);
                var colour = entry.Length > 2 && entry[2].Length > 0
                    ? (LedColourType)Enum.Parse(typeof(LedColourType), entry[2])
                    : default(LedColourType);
                var paneInfo = new DockingPaneInfo(deviceType, ProtocolParameterId(entry[0]), entry.Length > 1 ? entry[1] : string.Empty, colour);

                table.Add(new ActivatorDictionary(deviceType, (WindowLayout)Enum.Parse(typeof(WindowLayout), slot[1]), parameterType, functionIndex), paneInfo);
                indices[paneInfo] = functionIndex;
            }

            functionIndices = indices;
            parameters = table;
        }

        /// <summary>
        /// The static DeviceParameterId field "Protocol.Field" of the OSC protocol classes.
        /// </summary>
        private static DeviceParameterId ProtocolParameterId(string name)
        {
            string[] parts = name.Split('.');
            Type protocol = typeof(LisaOscProtocol).Assembly.GetType(typeof(LisaOscProtocol).Namespace + "." + parts[0], true);
            FieldInfo field = protocol.GetField(parts[1], BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                throw new FormatException($"{SettingsFileName}: {protocol.Name} has no parameter {parts[1]}");
            }
            return (DeviceParameterId)field.GetValue(null);
        }
    }
}
