using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.ScreenTopology
{
    /// <summary>
    /// The screen order of each physical model, from the settings file ScreenTopology.cfg: the one in the
    /// config folder (SystemFilePaths.ConfigFileDir), else the copy that ships beside this assembly. Each
    /// line: a physical model = its screen ids, left to right. '#' starts a comment; a model the file
    /// leaves out has no order (null), so its screens keep their positions.
    /// </summary>
    public partial class ScreenTopologyManager
    {
        public const string SettingsFileName = "ScreenTopology.cfg";

        public static string SettingsFilePath
        {
            get
            {
                if (SystemFilePaths.ProductFileStructureKnown)
                {
                    string configured = Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
                    if (File.Exists(configured))
                    {
                        return configured;
                    }
                }
                return Path.Combine(Path.GetDirectoryName(typeof(ScreenTopologyManager).Assembly.Location), SettingsFileName);
            }
        }

        static readonly Lazy<Dictionary<NetworkTypes.PhysicalModel, NetworkTypes.ScreenID[]>> screenOrders =
            new Lazy<Dictionary<NetworkTypes.PhysicalModel, NetworkTypes.ScreenID[]>>(ReadScreenOrders);

        static Dictionary<NetworkTypes.PhysicalModel, NetworkTypes.ScreenID[]> ReadScreenOrders()
        {
            var orders = new Dictionary<NetworkTypes.PhysicalModel, NetworkTypes.ScreenID[]>();
            foreach (string line in File.ReadAllLines(SettingsFilePath))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length == 2)
                {
                    var model = (NetworkTypes.PhysicalModel)Enum.Parse(typeof(NetworkTypes.PhysicalModel), setting[0].Trim());
                    orders[model] = setting[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(id => (NetworkTypes.ScreenID)Enum.Parse(typeof(NetworkTypes.ScreenID), id)).ToArray();
                }
            }
            return orders;
        }

        /// <summary>
        /// The screen ids of a physical model, left to right; null where the settings give the model no order.
        /// </summary>
        internal static NetworkTypes.ScreenID[] SortVector(NetworkTypes.PhysicalModel model)
        {
            NetworkTypes.ScreenID[] order;
            return screenOrders.Value.TryGetValue(model, out order) ? order : null;
        }
    }
}
