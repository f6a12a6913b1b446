/*
 * Translates between Dante device channels and network addresses for the patch translator.
 * BuildMethod takes a descriptor of type "Dante", strips an optional " (Comp)" suffix from the
 * name, and picks the driver of that name whose classification agrees with the suffix. It then
 * parses an Id such as "7" or "SUBHOST 7" and returns the address of that input. ResolveOutline
 * reverses this: it finds the driver by host, appends the suffix for compensated classifications,
 * and writes the channel Id with its sub-host prefix omitted when that sub-host is the driver's
 * default. Both directions share that default, taken from GetSupportedSubHost, so an Id written by
 * one is parsed back to the same sub-host by the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace PatchRouting
{
    /// <summary>
    /// A class to convert from a describing string, SubHostID and ChannelID to an SolraLor.Address
    /// </summary>
    class DatabaseAttributeOutlineAttribute : PluginConverterOutlineAttribute
    {
        private static readonly SeverityTraceSource
            trace = new SeverityTraceSource("DanteSourceTranslator");

        const string DeviceType = "Dante";
        const string CompensatedSuffix = " (Comp)";

        /// <summary>
        /// Order matters: the first entry whose collection has inputs becomes the device's default
        /// sub-host, so TX is preferred over RX.
        /// </summary>
        readonly SubHostId[] supportedSubHosts =
        {
            SubHostId.TX_UNCOMPENSATED,
            SubHostId.RX_UNCOMPENSATED,
        };

        /// <summary>
        /// Matched by exact classification Name. A device is compensated only when its
        /// classification is one of these.
        /// </summary>
        readonly string[] compensatedClassifications =
        {
            "8 I/O Dante Stage Box (Compensated)",
            "16 In Dante Stage Box (Compensated)",
        };

        public DatabaseAttributeOutlineAttribute()
        {
        }

        #region Helper Functions

        private IEnumerable<DanteDeviceDriver> GetDriversByName(string name)
        {
            return
                DeviceDriverLookup.Instance.GetDeviceDrivers(name, false);
        }

        /// <summary>
        /// Returns the first supported sub-host with at least one input. When none has inputs, it
        /// traces an error and returns null, and both callers then drop the lookup.
        /// </summary>
        private SubHostId? GetSupportedSubHost(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);

            foreach (SubHostId subHost in supportedSubHosts)
            {
                if (driver.GetDeviceIOCollection(subHost)?.Inputs?.Any() == true)
                    return subHost;
            }

            trace.TraceEvent(
                TraceEventType.Error,
                0,
                "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")",
                driver.DanteDeviceClassification.UserFriendlyName,
                driver.Name);
            return null;
        }
        #endregion

        /// <summary>
        /// Several drivers can share a host. ResolveOutline uses only the first one.
        /// </summary>
        private IEnumerable<DanteDeviceDriver> GetDriversByHost(ushort host)
        {
            return DeviceDriverLookup.Instance.AllDevices.Where(d => d.NetHost.Address.Host == host);
        }


        /// <summary>
        /// The only descriptor type this translator accepts.
        /// </summary>
        public string[] OpenCondition => new[] { DeviceType };

        /// <summary>
        /// A space separates the prefix from the number, as TryParseChannelId splits on a space,
        /// for example "RX_UNCOMPENSATED 5".
        /// </summary>
        private string BuildChannelId(int channelNumber, SubHostId subHost, SubHostId defaultSubHost)
        {
            // When the sub-host equals the default, the prefix is left out. For example, channel 5
            // on the default sub-host gives just "5".
            string subHostDesc = defaultSubHost == subHost ? string.Empty : subHost.ToDescription();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(subHostDesc)) builder.Append(subHostDesc).Append(' ');
            builder.Append(channelNumber);

            return builder.ToString();
        }

        /// <summary>
        /// Splits the Id on spaces. A single part is the channel number on the default sub-host.
        /// Otherwise the first part names the sub-host and the last part is the number, and any
        /// parts between are ignored. For example, "RX_UNCOMPENSATED 5" gives RX with 5, and "7"
        /// gives the default with 7. A failure is traced and returns false.
        /// </summary>
        private bool TryParseChannelId(
            string id,
            SubHostId defaultSubHost,
            out int channelNumber,
            out SubHostId subHost)
        {
            subHost = defaultSubHost;
            string[] channelID = id.Split(' ');

            string channelSubHostString = channelID.Length == 1 ? null : channelID.First();
            string channelString = channelID.Last();

            if (!int.TryParse(channelString, out channelNumber))
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Cannot parse channel number from \"{0}\" (ID: \"{1}\")",
                    channelString,
                    id);
                return false;
            }

            if (!string.IsNullOrEmpty(channelSubHostString) &&
                !channelSubHostString.TryGetEnumValue(out subHost))
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")",
                    channelSubHostString,
                    id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns an address into a Dante descriptor. Every failure returns null, is only traced,
        /// and leaves problem null.
        /// </summary>
        public PartitionInfoOutlineAttribute ResolveOutline(Address address, out string problem)
        {
            problem = null;
            DanteDeviceDriver originalDDD =
                GetDriversByHost(address.Host).FirstOrDefault();

            if (originalDDD == null)
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "No Device Driver found (Address: \"{0}\")",
                    address);
                return null;
            }

            // Compensated devices get the " (Comp)" suffix on their name, so BuildMethod can tell
            // them apart from a device of the same name.
            bool compensated = compensatedClassifications.Contains(
                originalDDD.DanteDeviceClassification.Name);

            string deviceName = originalDDD.Name + (compensated ? CompensatedSuffix : string.Empty);

            SubHostId? defaultSubHost = GetSupportedSubHost(originalDDD);

            if (defaultSubHost == null)
            {
                trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")",
                    address,
                    originalDDD.DanteDeviceClassification.UserFriendlyName);
                return null;
            }

            // The sub-host comes from the address itself and may differ from the default. In that
            // case BuildChannelId adds its prefix.
            SubHostId sourceSubHost = (SubHostId) address.SubHost;

            List<DeviceIO> possibleLocs = originalDDD.GetDeviceIOCollection(sourceSubHost).Inputs.ToList();
            // Finds the input whose address equals the given one. Its Number, not its list
            // position, goes into the Id.
            int channel = possibleLocs.FindIndex(o => o.ParameterisedNetDomain.Address.Equals(address));
            DeviceIO loc = channel >= 0 ? possibleLocs.ElementAtOrDefault(channel) : null;

            if (loc == null)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")",
                    sourceSubHost,
                    channel,
                    originalDDD.DanteDeviceClassification.UserFriendlyName,
                    address);
                return null;
            }

            return new PartitionInfoOutlineAttribute(
                BuildChannelId(loc.Number, sourceSubHost, (SubHostId) defaultSubHost),
                deviceName,
                DeviceType);
        }

        /// <summary>
        /// Only a missing device sets problem. Other failures are only traced, and a type other
        /// than "Dante" returns null silently, so other translators' sources raise no status
        /// message here.
        /// </summary>
        public Address? BuildMethod(PartitionInfoOutlineAttribute source, out string problem)
        {
            problem = null;
            if (!OpenCondition.Contains(source.Type))
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Device Type not supported (Type: \"{0}\")",
                    source.Type);
                return null;
            }

            // Removes everything from the last occurrence of the suffix, so "Stage A (Comp)"
            // becomes "Stage A" with a compensated request.
            bool requestCompensated = source.Name.EndsWith(CompensatedSuffix);

            string parsedName = requestCompensated
                ? source.Name.Remove(source.Name.LastIndexOf(CompensatedSuffix, StringComparison.Ordinal))
                : source.Name;

            // Among drivers with the parsed name, the first whose compensated status matches the
            // request is used.
            DanteDeviceDriver targetDanteDevice = GetDriversByName(parsedName)
                .FirstOrDefault(d => requestCompensated == compensatedClassifications.Contains(d.DanteDeviceClassification.Name));

            if (targetDanteDevice == null)
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "No Device Driver found (Name: \"{0}\")",
                    source.Name);
                problem = $"{source.Name} not found";
                return null;
            }

            SubHostId? defaultSubHost = GetSupportedSubHost(targetDanteDevice);

            if (defaultSubHost == null)
            {
                trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")",
                    source.Name,
                    targetDanteDevice.DanteDeviceClassification.UserFriendlyName);
                return null;
            }

            // The default sub-host decides how an Id without a prefix is read.
            if (!TryParseChannelId(source.Id, (SubHostId) defaultSubHost, out int channel, out SubHostId subHost))
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Failed to parse ChannelID \"{0}\"",
                    source.Id);
                return null;
            }

            // Looks up the input by its channel Number in the parsed sub-host's collection, not by
            // position.
            DeviceIO loc = targetDanteDevice.GetDeviceIOCollection(subHost)?.Inputs.ToList()
                .FirstOrDefault(o => o.Number == channel);

            if (loc == null)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")",
                    subHost,
                    channel,
                    targetDanteDevice.DanteDeviceClassification.UserFriendlyName,
                    source.Name);
                return null;
            }

            return loc.ParameterisedNetDomain.Address;
        }
    }
}
