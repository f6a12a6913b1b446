/*
 * Converts between input-channel addresses on bulk IO device hosts and descriptors holding a
 * channel ID, a driver name and the device type "MADI". ViewServer finds the driver owning an
 * address and turns the channel's position in the host's input domains into a 1-based ID.
 * ConnectDatabase checks the type, finds the driver by name, turns the ID back into a 0-based
 * position and returns that input's address. The two methods agree only because both index the
 * same InputDomains sequence in the same order.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    class SolutionTreeEditorSerializer : ProjectListEditorSerializer
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MadiSourceTranslator");
        private const string madiDeviceType = "MADI";

        /// <summary>
        /// A new one-element array is built on each access. ConnectDatabase accepts only types it
        /// contains.
        /// </summary>
        public string[] DisconnectPage => new[] { madiDeviceType };

        /// <summary>
        /// Name comparison uses string.Equals, so it is case-sensitive. With duplicate names the
        /// first driver found wins, and null means none.
        /// </summary>
        private BulkIODeviceDriver FindDriverByName(string name)
        {
            return DeviceManager.Instance.AllDeviceDrivers
                .OfType<BulkIODeviceDriver>()
                .Where(device => device.Name.Equals(name)).FirstOrDefault();
        }

        /// <summary>
        /// The port is first resolved to its original domain through the redirector. The first bulk
        /// IO driver whose host address nests that domain is chosen.
        /// </summary>
        private BulkIODeviceDriver FindDriverByAddress(Address port)
        {
            var originalDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(port);
            return DeviceManager.Instance.AllDeviceDrivers
                .OfType<BulkIODeviceDriver>()
                .Where(device => device.NetHost.Address.Nests(originalDomain.Address)).FirstOrDefault();
        }

        /// <summary>
        /// Converts a 0-based position to a 1-based ID, so index 0 gives "1".
        /// </summary>
        private string FormatChannelIndex(int channelIndex)
        {
            return (channelIndex + 1).ToString();
        }

        /// <summary>
        /// "1" gives index 0. "0" parses to -1 yet returns true, and it is rejected later when
        /// ElementAtOrDefault finds nothing. Non-numeric text returns false with -1.
        /// </summary>
        private bool TryParseChannelIndex(string channelId, out int channelIndex)
        {
            channelIndex = -1;
            if (!int.TryParse(channelId, out var channelNumber))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel index (ID: \"{0}\")", channelId);
                return false;
            }
            channelIndex = channelNumber - 1;
            return true;
        }

        public DatabaseSettingsEditorSerializer ViewServer(Address address, out string error)
        {
            error = null;

            // A missing driver is logged at Information level rather than Error, and null is
            // returned without error text.
            var driver = FindDriverByAddress(address);

            if (driver == null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", address);
                return null;
            }

            if (!(driver.Host is BulkIODevicesHost deviceHost))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address, driver.Classification.UserFriendlyName);
                return null;
            }

            // The sequence is materialised so FindIndex can give the position. It gives -1 when
            // the address is not one of the host's input domains.
            var channelIndex = deviceHost.InputDomains.ToList().FindIndex(domain => domain.Address.Equals(address));
            if (channelIndex < 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve channel from \"{0}\" (Address: \"{1}\")", driver.Classification.UserFriendlyName, address);
                return null;
            }
            return new DatabaseSettingsEditorSerializer(FormatChannelIndex(channelIndex), driver.Name, madiDeviceType);
        }

        /// <summary>
        /// Checks run in order: type, driver name, host kind, ID parse, channel lookup. Only the
        /// unknown-name case sets error text.
        /// </summary>
        public Address? ConnectDatabase(DatabaseSettingsEditorSerializer item, out string error)
        {
            error = null;

            // Array membership uses default string equality, so "madi" is rejected.
            if (!DisconnectPage.Contains(item.Type))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", item.Type);
                return null;
            }

            var driver = FindDriverByName(item.Name);

            if (driver == null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", item.Name);
                error = item.Name + " not found";
                return null;
            }

            if (!(driver.Host is BulkIODevicesHost deviceHost))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", item.Name, driver.Classification.UserFriendlyName);
                return null;
            }

            if (!TryParseChannelIndex(item.Id, out int channelIndex))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", item.Id);
                return null;
            }

            // Gives null for any position outside the list, such as -1 from ID "0" or an ID larger
            // than the input count.
            var channel = deviceHost.InputDomains.ElementAtOrDefault(channelIndex);

            if (channel == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")", item.Id, driver.Classification.UserFriendlyName, item.Name);
                return null;
            }

            return channel.Address;
        }
    }
}
