/*
 * Source translator for Dante device inputs, advertising the device type "Dante". OrderToolbar
 * maps a router address to a source named after the device driver on that host, with an id built
 * from the input's channel number. CopyConnection reverses this: it finds the driver by name,
 * parses the id and returns that input's address. Both directions pick a default sub host with
 * GetSupportedSubHost, and that choice decides whether a channel id carries a sub-host prefix.
 * Compensated drivers get " (Comp)" added to their name, and import strips it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class TextFileManagerMethodTree : BookmarkTypeMethodTree
    {
        #region Constants

        private const string DeviceType = "Dante";

        private const string CompensatedSuffix = " (Comp)";
        #endregion

        #region Member constants

        /// <summary>
        /// Order matters: GetSupportedSubHost returns the first of these that has inputs, so
        /// Interface1 wins when both have them.
        /// </summary>
        private readonly SubHostId[] supportedSubHosts =
        {
            // Only supports following sub hosts
            SubHostId.DigitalStageboxInterface1, SubHostId.DigitalStageboxInterface2
        };

        /// <summary>
        /// These are compared by exact classification name in both directions; a driver with either
        /// name is exported as "Name (Comp)".
        /// </summary>
        private readonly string[] compensatedClassifications =
        {
            // Device types whose names get the compensated suffix
            "8 I/O Dante Stage Box (Compensated)", "16 In Dante Stage Box (Compensated)"
        };
        #endregion

        #region Type static Fields

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("DanteSourceTranslator");

        #endregion
        #region Methods

        public string[] DisconnectBitmap
        {
            get
            {
                return new[]
                {
                    DeviceType
                };
            }
        }

        private IEnumerable<DanteDeviceDriver> GetDriversByName(string name)
        {
            return DeviceDriverLookup.Instance.GetDeviceDrivers(name, false);
        }

        /// <summary>
        /// The sub host chosen here becomes the default in channel ids. A device whose only
        /// input-bearing interface is Interface2 therefore writes bare numbers for its Interface2
        /// channels.
        /// </summary>
        private SubHostId? GetSupportedSubHost(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);

            foreach (var candidateSubHost in supportedSubHosts)
            {
                if (driver.GetDeviceIOCollection(candidateSubHost)?.Inputs?.Any() == true)
                {
                    return candidateSubHost;
                }
            }

            // No channels of appropriate type found
            Log.TraceEvent(TraceEventType.Error, 0,
                "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")",
                driver.DanteDeviceClassification.UserFriendlyName, driver.Name);

            // A null result makes both OrderToolbar and CopyConnection give up on the device.
            return null;
        }

        /// <summary>
        /// This matches on host only, and OrderToolbar uses just the first driver found.
        /// </summary>
        private IEnumerable<DanteDeviceDriver> GetDriversByHost(ushort host)
        {
            return DeviceDriverLookup.Instance.AllDevices.Where(
                x => x.NetHost.Address.Host == host);
        }

        /// <summary>
        /// The default sub host gets no prefix, so channel 3 on it formats as "3"; other sub hosts
        /// prefix their description followed by a space.
        /// </summary>
        private string FormatChannelId(int number, SubHostId subHost, SubHostId defaultSubHost)
        {
            var description = defaultSubHost == subHost ? string.Empty : subHost.ToDescription();
            var result = new StringBuilder();
            if (!string.IsNullOrEmpty(description))
            {
                result.Append(description).Append(' ');
            }

            result.Append(number);
            return result.ToString();
        }

        /// <summary>
        /// An id with one token has no prefix: "3" gives channel 3 on defaultSubHost. With more
        /// tokens, the first is read as the sub-host enum value and the last as the number. subHost
        /// keeps defaultSubHost unless a prefix parses.
        /// </summary>
        private bool TryParseChannelId(
            string channelId, SubHostId defaultSubHost, out int channelNumber, out SubHostId subHost)
        {
            subHost = defaultSubHost;

            var split = channelId.Split(' ');

            var deviceInput = split.Length == 1 ? null : split.First();
            var deviceNumber = split.Last();

            if(!int.TryParse(deviceNumber, out channelNumber))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", deviceNumber, channelId);
                return false;
            }

            if (!string.IsNullOrEmpty(deviceInput) &&
                !EnumExtensions.TryGetEnumValue(deviceInput, out subHost))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")", deviceInput, channelId);
                return false;
            }

            return true;
        }

        public MemoryOptionsMethodTree OrderToolbar(Address address, out string error)
        {
            error = null;
            var driver = GetDriversByHost(address.Host).FirstOrDefault();
            if (driver == null)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "No Device Driver found (Address: \"{0}\")", address);
                return null;
            }

            // For example, driver "Stage A" with classification "16 In Dante Stage Box
            // (Compensated)" becomes source name "Stage A (Comp)".
            var isCompensated = this.compensatedClassifications.Contains(driver.DanteDeviceClassification.Name);
            var sourceDeviceName = driver.Name + (isCompensated ? CompensatedSuffix : string.Empty);

            // Checked even though the address's own sub host is used below. A driver with no
            // inputs on any supported sub host is rejected here, and the result is the default sub
            // host that FormatChannelId compares against.
            var dataSource = GetSupportedSubHost(driver);
            if (dataSource == null)
            {
                Log.TraceEvent(TraceEventType.Warning, 0,
                    "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address, driver.DanteDeviceClassification.UserFriendlyName);
                return null;
            }

            // Inputs are looked up on the sub host encoded in the address, which can differ from
            // the default.
            var subHost = (SubHostId)address.SubHost;
            var inputs = driver.GetDeviceIOCollection(subHost)?.Inputs?.ToList();
            if (inputs == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "No {0} inputs on \"{1}\" (Address: \"{2}\")", subHost, driver.DanteDeviceClassification.UserFriendlyName, address);
                return null;
            }
            // FindIndex returns -1 when no input carries this address; that yields null and the
            // trace reports channel -1.
            var deviceInputIndex = inputs.FindIndex(d => d.ParameterisedNetDomain.Address.Equals(address));
            var  deviceInput= deviceInputIndex >= 0 ? inputs.ElementAtOrDefault(deviceInputIndex) : null;

            if (deviceInput == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")", subHost, deviceInputIndex, driver.DanteDeviceClassification.UserFriendlyName, address);
                return null;
            }
            // The id uses the input's Number, not its list position, so CopyConnection can find
            // the input again by number.
            return new MemoryOptionsMethodTree(FormatChannelId(deviceInput.Number, subHost, dataSource.Value), sourceDeviceName, DeviceType);
        }

        public Address? CopyConnection(MemoryOptionsMethodTree source, out string error)
        {
            error = null;
            // Error stays null here, so declining a non-Dante source posts no status message.
            if (!DisconnectBitmap.Contains(source.Type))
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "Device Type not supported (Type: \"{0}\")", source.Type);
                return null;
            }

            // The suffix test is ordinal, and LastIndexOf cuts only the final " (Comp)", so "A
            // (Comp) (Comp)" becomes "A (Comp)".
            var hasCompSuffix = source.Name.EndsWith(CompensatedSuffix);
            var realDeviceName = hasCompSuffix ? source.Name.Remove(source.Name.LastIndexOf(CompensatedSuffix, StringComparison.Ordinal)) : source.Name;
            // A suffixed name matches only compensated drivers and a plain name only
            // non-compensated ones, so two devices sharing a name stay distinct.
            var driver = GetDriversByName(realDeviceName).FirstOrDefault(it =>
                hasCompSuffix ==
                this.compensatedClassifications.Contains(it.DanteDeviceClassification.Name));
            if (driver == null)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "No Device Driver found (Name: \"{0}\")", source.Name);
                // This is the only path that sets an error, so a missing device is the one Dante
                // failure that reaches the status bar through ImportSource.
                error = $"{source.Name} not found";
                return null;
            }

            // Device is valid Dante device with correct classification
            var dataSource = GetSupportedSubHost(driver);
            if (dataSource == null)
            {
                Log.TraceEvent(TraceEventType.Warning, 0,
                    "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", source.Name, driver.DanteDeviceClassification.UserFriendlyName);
                return null;
            }

            // For example, with default Interface1, "5" gives channel 5 on Interface1, while a
            // prefixed id selects another sub host.
            if (!TryParseChannelId(
                source.Id, dataSource.Value, out var channelNumber, out var subHost))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Failed to parse ChannelID \"{0}\"", source.Id);
                return null;
            }

            // The input is matched by channel Number rather than index, mirroring how OrderToolbar
            // formats the id.
            var input = driver.GetDeviceIOCollection(subHost)
                .Inputs.
                ToList().
                FirstOrDefault(it => it.Number == channelNumber);

            if (input == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")",
                    subHost, channelNumber, driver.DanteDeviceClassification.UserFriendlyName, source.Name);
                return null;
            }

            return input.ParameterisedNetDomain.Address;
        }
        #endregion
    }
}
