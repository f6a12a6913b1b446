/*
 * Translates between network addresses and channel descriptors for BulkIO device drivers. A
 * descriptor holds a 1-based channel ID, a driver name and the type "MADI". DisconnectStub goes
 * from address to descriptor: it finds the driver that hosts the address, then the position of the
 * address among the host's input domains. TestEmulator goes back: it checks the type, finds the
 * driver by name, parses the ID and indexes the same input domain list. Every lookup failure is
 * traced and returns null rather than throwing.
 */
namespace RecallableRouting
{
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;

    internal class ActivatorLayoutDatabaseEditor : XmlFileSettingsDatabaseEditor
    {
        private const string MadiType = "MADI";
        /// <summary>
        /// Shared by all instances; every lookup failure in this class is traced through it.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MadiSourceTranslator");
        public ActivatorLayoutDatabaseEditor()
        {
        }

        /// <summary>
        /// Builds a new one-element array on each read. TestEmulator rejects any descriptor whose
        /// Type is not in this list.
        /// </summary>
        public string[] SortStream
        {
            get
                { return new[] { MadiType }; }
        }

        /// <summary>
        /// Uses a case-sensitive ordinal match on the driver name and returns the first match, or
        /// null if no BulkIO driver has that name.
        /// </summary>
        private BulkIODeviceDriver FindDriverByName(string name)
        {
            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
                .Where(driver => driver.Name.Equals(name)).FirstOrDefault();
        }

        /// <summary>
        /// Maps the address back to its original domain through the redirector. It then picks the
        /// first BulkIO driver whose host domain address nests that domain's address, or null if
        /// none does.
        /// </summary>
        private BulkIODeviceDriver FindDriverByAddress(Address address)
        {
            Domain originalDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(address);
            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
                .Where(driver => ((Domain)driver.NetHost).Address.Nests(originalDomain.Address)).FirstOrDefault();
        }

        /// <summary>
        /// Turns a 0-based list index into the 1-based ID written in descriptors. For example,
        /// index 0 gives "1".
        /// </summary>
        private string ChannelIndexToId(int channelIndex)
        {
            return (channelIndex + 1).ToString();
        }

        /// <summary>
        /// Reverses ChannelIndexToId; for example "3" gives index 2. The ID "0" parses and yields
        /// -1; TestEmulator then finds no element for it.
        /// </summary>
        private bool TryParseChannelId(string channelId, out int channelIndex)
        {
            // Set before parsing so the out value is -1 on failure.
            channelIndex = -1;
            int channelID;
            if (!int.TryParse(channelId, out channelID))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel index (ID: \"{0}\")", channelId);
                return false;
            }

            channelIndex = channelID - 1;
            return true;
        }

        public RegistryAttributeDatabaseEditor DisconnectStub(Address address)
        {
            BulkIODeviceDriver deviceDriver = FindDriverByAddress(address);
            if (deviceDriver == null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", address);
                return null;
            }

            BulkIODevicesHost host = deviceDriver.Host as BulkIODevicesHost;
            if (host == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address, deviceDriver.Classification.UserFriendlyName);
                return null;
            }

            // The channel is the address's position in the host's input domain order, so
            // reordering InputDomains changes which ID an address gets.
            int channel = host.InputDomains.ToList().FindIndex(domain => domain.Address.Equals(address));
            if (channel < 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve channel from \"{0}\" (Address: \"{1}\")", deviceDriver.Classification.UserFriendlyName, address);

                return null;
            }

            // Converts the 0-based position to a 1-based ID before storing it in the descriptor.
            return new RegistryAttributeDatabaseEditor(ChannelIndexToId(channel), deviceDriver.Name, MadiType);
        }

        public Address? TestEmulator(RegistryAttributeDatabaseEditor deviceChannel)
        {
            if (!SortStream.Contains(deviceChannel.Type))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", deviceChannel.Type);
                return null;
            }

            BulkIODeviceDriver deviceDriver = FindDriverByName(deviceChannel.Name);
            if (deviceDriver == null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", deviceChannel.Name);
                return null;
            }

            BulkIODevicesHost host = deviceDriver.Host as BulkIODevicesHost;
            if (host == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", deviceChannel.Name, deviceDriver.Classification.UserFriendlyName);
                return null;
            }

            int channelID;
            // A parse failure is traced twice: once inside TryParseChannelId and again here.
            if (!TryParseChannelId(deviceChannel.Id, out channelID))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", deviceChannel.Id);

                return null;
            }

            // ElementAtOrDefault returns null for negative or too-large indices instead of
            // throwing. Both cases are then handled by the null check below.
            Domain channel = host.InputDomains.ElementAtOrDefault(channelID);
            if (channel == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")", deviceChannel.Id, deviceDriver.Classification.UserFriendlyName, deviceChannel.Name);

                return null;
            }

            return channel.Address;
        }
    }
}
