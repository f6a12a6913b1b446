using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DanteEnabledDevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PatchRouting
{
    /// <summary>DirectoryManager for Dante-based Domains.</summary>
    class DeploymentStackDirectoryManager : DockingPaneStreamDirectoryManager
    {
        private const string DanteType = "Dante";
        private const string CompensatedSuffix = " (Comp)";
        /// <summary>
        /// The order matters. The first of these subhosts that has inputs becomes the default,
        /// whose prefix is left out of channel ids.
        /// </summary>
        private readonly SubHostId[] supportedSubHosts = new SubHostId[] { SubHostId.InA, SubHostId.OutA };
        /// <summary>
        /// Devices of these classifications get CompensatedSuffix appended to their exported name.
        /// On import the suffix selects between a compensated and a plain device with the same
        /// name.
        /// </summary>
        private readonly string[] compensatedClassifications = new string[] { "8 I/O Dante Stage Box (Compensated)", "16 In Dante Stage Box (Compensated)" };

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DanteSourceTranslator");




        /// <summary>Constructor.</summary>
        public DeploymentStackDirectoryManager()
        {
        }




        /// <summary>Gets the Classification types which this DirectoryManager can handle.</summary>
        public string[] SaveReference
        {
            get
            {
                return new string[] { DanteType };
            }
        }


        /// <summary>Returns all DanteDeviceDrivers whose device names match the
        /// provided string.</summary>
        /// <param name="name">The string to check device names against.</param>
        /// <returns>Matching DanteDeviceDrivers.</returns>
        private IEnumerable<DanteDeviceDriver> GetDriversByName(string name)
        {
            return DeviceDriverLookup.Instance.GetDeviceDrivers(name, false);
        }

        /// <summary>Returns the first SubHost (one of which this DirectoryManager is compatible with)
        /// containing inputs in the provided DanteDeviceDriver. Returns null if there are none.</summary>
        /// <param name="driver">The DanteDeviceDriver.</param>
        /// <returns>The first SubHost meeting the above conditions, or null.</returns>
        private SubHostId? FindInputSubHost(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);
            foreach (SubHostId subHost in supportedSubHosts)
            {
                // A missing IO collection or input list is treated like an empty one rather than
                // throwing.
                if (driver.GetDeviceIOCollection(subHost)?.Inputs?.Any() == true)
                {
                    return subHost;
                }
            }
            Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")", driver.DanteDeviceClassification.UserFriendlyName, driver.Name);
            return null;
        }

        /// <summary>Returns all DanteDeviceDrivers which have the provided Host ID.</summary>
        /// <param name="host">The Host ID.</param>
        /// <returns>Matching DanteDeviceDrivers.</returns>
        private IEnumerable<DanteDeviceDriver> GetDriversByHost(ushort host)
        {
            // Matching is by host only, so on export the first device on that host is used
            // whatever the subhost.
            return DeviceDriverLookup.Instance.AllDevices.Where(driver => driver.NetHost.Address.Host == host);
        }

        /// <summary>Returns the formatted ID based on the provided values.</summary>
        /// <param name="channel">The channel number.</param>
        /// <param name="subHost">The channel SubHost.</param>
        /// <param name="defaultSubHost">The default SubHost (to be ignored).</param>
        /// <returns>The ID.</returns>
        private string FormatChannelId(int channel, SubHostId subHost, SubHostId defaultSubHost)
        {
            // Only the default subhost has its prefix dropped. For example, channel 3 on the
            // default gives "3", while a non-default subhost gives its description followed by
            // "3". A space is added between them.
            string prefix = defaultSubHost.Equals(subHost) ? string.Empty : subHost.ToDescription();
            System.Text.StringBuilder id = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(prefix))
            {
                id.Append(prefix).Append(' ');
            }
            id.Append(channel);
            return id.ToString();
        }

        /// <summary>Returns the components represented by the provided formatted ID.</summary>
        /// <param name="id">The provided formatted ID.</param>
        /// <param name="defaultSubHost">The default SubHost (to be ignored).</param>
        /// <param name="channel">The channel number.</param>
        /// <param name="subHost">The channel SubHost.</param>
        /// <returns>True if the ID could be parsed correctly. False otherwise.</returns>
        private bool ParseChannelId(string id, SubHostId defaultSubHost, out int channel, out SubHostId subHost)
        {
            subHost = defaultSubHost;
            // A prefixed id is expected as "<subhost> <number>". With a single part the default
            // subhost applies, and for three or more parts only the first and last are read.
            string[] parts = id.Split(' ');
            string subHostText = parts.Length == 1 ? null : parts.First(), channelText = parts.Last();
            if (!int.TryParse(channelText, out channel))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", channelText, id);
                return false;
            }
            // The subhost text must parse as a SubHostId enum value, by name or by the
            // description that FormatChannelId writes.
            if (!string.IsNullOrEmpty(subHostText) && !subHostText.TryGetEnumValue(out subHost))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")", subHostText, id);
                return false;
            }
            return true;
        }

        /// <summary>Attempts to retrieve the MenuStreamDirectoryManager represented by the provided
        /// Address, that this DirectoryManager is capable of handling.</summary>
        /// <param name="address">The Address to retrieve data from.</param>
        /// <param name="falseaddr">Additional information if the method fails.</param>
        /// <returns>Data corresponding to the provided Address.</returns>
        public MenuStreamDirectoryManager DetachPackage(Address address, out string falseaddr)
        {
            falseaddr = null;
            // Only one driver per host is considered. If a host has several, the first one
            // decides.
            DanteDeviceDriver driver = GetDriversByHost(address.Host).FirstOrDefault();
            if (driver == null)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", address);
                return null;
            }
            bool compensated = compensatedClassifications.Contains(driver.DanteDeviceClassification.Name);
            string name = driver.Name + (compensated ? CompensatedSuffix : string.Empty);
            SubHostId? defaultSubHost = FindInputSubHost(driver);
            if (!defaultSubHost.HasValue)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address, driver.DanteDeviceClassification.UserFriendlyName);
                return null;
            }
            SubHostId subHost = (SubHostId)address.SubHost;
            // The lookup uses the address's own subhost, which may differ from the default found
            // above. The exported id then carries that subhost's prefix.
            List<DeviceIO> inputs = driver.GetDeviceIOCollection(subHost)?.Inputs?.ToList() ?? new List<DeviceIO>();
            // The index is used only for the log message. The exported id uses the input's own
            // Number, which need not equal index + 1.
            int index = inputs.FindIndex(io => io.ParameterisedNetDomain.Address.Equals(address));
            DeviceIO input = index >= 0 ? inputs.ElementAtOrDefault(index) : null;
            if (input == null)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")", subHost, index, driver.DanteDeviceClassification.UserFriendlyName, address);
                return null;
            }
            return new MenuStreamDirectoryManager(FormatChannelId(input.Number, subHost, defaultSubHost.Value), name, DanteType);
        }

        /// <summary>Returns the Address represented by the provided data.</summary>
        /// <param name="source">The MenuStreamDirectoryManager to retrieve an Address from.</param>
        /// <param name="falseaddr">Additional information if the method fails.</param>
        /// <returns>An Address corresponding to the provided data.</returns>
        public Address? ShowSymbol(MenuStreamDirectoryManager source, out string falseaddr)
        {
            falseaddr = null;
            if (!SaveReference.Contains(source.Type))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", source.Type);
                return null;
            }
            // The suffix is detected with the culture-sensitive EndsWith, but removed at its last
            // ordinal position. A name such as "Box (Comp)" resolves as device "Box" with a
            // compensated classification.
            bool compensated = source.Name.EndsWith(CompensatedSuffix);
            string name = compensated ? source.Name.Remove(source.Name.LastIndexOf(CompensatedSuffix, StringComparison.Ordinal)) : source.Name;
            // A plain name never matches a compensated device, and the reverse also holds, so two
            // devices with the same name stay distinct.
            DanteDeviceDriver driver = GetDriversByName(name).FirstOrDefault(candidate => compensated == compensatedClassifications.Contains(candidate.DanteDeviceClassification.Name));
            if (driver == null)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", source.Name);
                // Only an unknown device name gets a status bar reason. The later failures return
                // null silently apart from the trace.
                falseaddr = source.Name + " not found";
                return null;
            }
            SubHostId? defaultSubHost = FindInputSubHost(driver);
            if (!defaultSubHost.HasValue)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", source.Name, driver.DanteDeviceClassification.UserFriendlyName);
                return null;
            }
            int channel;
            SubHostId subHost;
            if (!ParseChannelId(source.Id, defaultSubHost.Value, out channel, out subHost))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", source.Id);
                return null;
            }

            // The input is matched by its Number, the same value written on export, rather than by
            // its position in the list.
            DeviceIO input = driver.GetDeviceIOCollection(subHost).Inputs.ToList().FirstOrDefault(io => io.Number == channel);
            if (input == null)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")", subHost, channel, driver.DanteDeviceClassification.UserFriendlyName, source.Name);
                return null;
            }
            return input.ParameterisedNetDomain.Address;
        }
    }
}
