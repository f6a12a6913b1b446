/*
 * Translates in both directions between network source addresses and device-channel descriptions,
 * for Dante devices and for MADI bulk IO devices. In each class, DeleteStub takes an address,
 * finds the driver and the channel that own it, and returns a description made of a channel ID, a
 * device name and the type string. ClosePartition takes such a description, checks its type
 * against ChangeVector, finds the driver by name, parses the ID and returns the channel's address.
 * Each class's ParseChannelId reads back the ID format its BuildChannelId writes, so the two must
 * change together. Every lookup failure is logged to the class's trace source and returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Aura;
using PRIRORA.BulkIO;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.AuraNetworkTypes;
using PRIRORA.NetworkTypes.BulkIO;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.TempestDanteTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.PatchRouting;

namespace PatchRouting
{
    /// <summary>
    /// Contains all functional methods related to Dante Devices - Stageboxes and Io Cards.
    /// </summary>
    internal class PaneServiceActivityQueue : AssemblyActivityQueue
    {
        #region Private fields

        /// <summary>
        /// Shared by every instance; lookup failures in this class are logged here and the public
        /// methods return null instead of throwing.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteSourceTranslator");

        #endregion

        #region Constructors

        public PaneServiceActivityQueue()
        {
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Order matters: GetSupportedSubHost picks the first entry here that has any inputs, so
        /// SecondInputs wins over Outputs when a driver has both, and that choice is the default
        /// sub-host left out of channel IDs.
        /// </summary>
        private readonly SubHostId[] supportedSubHosts = {SubHostId.SecondInputs, SubHostId.Outputs};
        /// <summary>
        /// Matched exactly against DanteDeviceClassification.Name; drivers with these
        /// classifications get CompensatedSuffix on their device name, so a compensated and an
        /// uncompensated box that share a driver name get distinct names.
        /// </summary>
        private readonly String[] compensatedClassifications = {"8 I/O Dante Stage Box (Compensated)",
                                               "16 In Dante Stage Box (Compensated)"};
        private const String DeviceType = "Dante";
        /// <summary>
        /// Appended to the driver name in DeleteStub and stripped again in ClosePartition, so
        /// driver "Stage A" with a compensated classification is described as "Stage A (Comp)".
        /// </summary>
        private const String CompensatedSuffix = " (Comp)";
        #endregion

        #region Public Properties

        /// <summary>
        /// Builds a new one-element array on each read; ClosePartition accepts a description only
        /// when its Type exactly matches an entry here.
        /// </summary>
        public string[] ChangeVector
        {
            get { return new[] {DeviceType}; }
        }

        #endregion

        #region Private Methods
        private IEnumerable<DanteDeviceDriver> GetDriversByName(String search)
            => DeviceDriverLookup.Instance.GetDeviceDrivers(search, false);

        /// <summary>
        /// Picks the driver's default sub-host: the first of supportedSubHosts whose IO collection
        /// has at least one input, treating a missing collection or input list as empty. Returns
        /// null and logs an error when none qualify, and both public methods treat that as an
        /// incompatible driver.
        /// </summary>
        private SubHostId? GetSupportedSubHost(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);

            foreach (SubHostId subHostId in supportedSubHosts)
            {
                if (driver.GetDeviceIOCollection(subHostId)?.Inputs?.Any() == true)
                {
                    return subHostId;
                }
            }

            traceSource.TraceEvent(TraceEventType.Error, 0,
                                   "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")",
                                   driver.DanteDeviceClassification.UserFriendlyName, driver.Name);

            return null;
        }

        /// <summary>
        /// Matches on the host part of the address only, so every channel address on one device
        /// finds the same driver; DeleteStub takes the first match.
        /// </summary>
        private IEnumerable<DanteDeviceDriver> GetDriversByHost(ushort ipAddress) => DeviceDriverLookup.Instance.AllDevices
            .Where(driver => driver.NetHost.Address.Host == ipAddress);

        /// <summary>
        /// Writes the channel number, prefixed by the sub-host's description and a space only when
        /// the sub-host differs from the default. With default SecondInputs, channel 5 on
        /// SecondInputs gives "5", while channel 5 on Outputs gives the Outputs description, a
        /// space, then "5".
        /// </summary>
        private String BuildChannelId(Int32 channelNumber, SubHostId subHost, SubHostId defaultSubHost)
        {
            var subHostText = defaultSubHost == subHost ? String.Empty : subHost.ToDescription();
            var sb = new System.Text.StringBuilder();
            if(!String.IsNullOrEmpty(subHostText))
            {
                sb.Append(subHostText).Append(' ');
            }
            sb.Append(channelNumber);

            return sb.ToString();
        }

        /// <summary>
        /// Reverses BuildChannelId: splits on spaces, reads the last part as the channel number
        /// and, when there is more than one part, the first part as the sub-host name; any parts in
        /// between are ignored. "5" yields channel 5 on the default sub-host, and an empty or
        /// non-numeric last part fails after logging.
        /// </summary>
        private bool ParseChannelId(String descriptor, SubHostId defaultSubHost, out Int32 channelNumber, out SubHostId subHost)
        {
            // Set first so that a one-part ID keeps the default sub-host.
            subHost = defaultSubHost;

            var parts = descriptor.Split(' ');
            var subHostPart = parts.Length == 1 ? null : parts.First();
            var indexPart = parts.Last();

            if(!Int32.TryParse(indexPart, out channelNumber))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", indexPart, descriptor);
                return false;
            }

            // A number-only ID skips this check; a prefix is accepted only when TryGetEnumValue
            // recognises it, so a round trip depends on that call reading the text ToDescription
            // wrote.
            if(!String.IsNullOrEmpty(subHostPart) && !subHostPart.TryGetEnumValue(out subHost))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")", subHostPart, descriptor);
                return false;
            }

            return true;
        }
        #endregion

        #region Public Methods
        // Describes the device channel found at the provided source address
        public MenuItemDictionaryActivityQueue DeleteStub(Address address, out String errorMessage)
        {
            errorMessage = null;
            // Finds the device by the address's host; an address that belongs to no known driver
            // ends here with null and no error message.
            var driver = GetDriversByHost(address.Host).FirstOrDefault();
            if(driver == null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                                       "No Device Driver found (Address: \"{0}\")", address);
                return null;
            }

            // The compensated flag comes from the classification's Name, while log messages use
            // its UserFriendlyName.
            var isCompensated = compensatedClassifications.Contains(driver.DanteDeviceClassification.Name);
            var deviceName = driver.Name + (isCompensated ? CompensatedSuffix : String.Empty);

            // Used only to decide whether the sub-host prefix can be left out of the ID; the
            // channel itself is looked up under the address's own sub-host.
            var defaultSubHost = GetSupportedSubHost(driver);
            if(defaultSubHost == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                                       "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")",
                                       address, driver.DanteDeviceClassification.UserFriendlyName);
                return null;
            }

            // The address's SubHost field is cast straight to the enum, so the channel may sit on
            // a sub-host other than the default.
            var subHost = (SubHostId) address.SubHost;

            var inputs = driver.GetDeviceIOCollection(subHost).Inputs.ToList();
            // Compares the full address, not just the host, with each input's domain address; the
            // ID is built from the channel's Number, not from this list position.
            var channelIndex = inputs.FindIndex(io => io.ParameterisedNetDomain.Address.Equals(address));
            var channel = channelIndex >= 0 ? inputs.ElementAtOrDefault(channelIndex) : null;
            if(channel == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")", subHost, channelIndex,
                    driver.DanteDeviceClassification.UserFriendlyName, address);
                return null;
            }
            return new MenuItemDictionaryActivityQueue(BuildChannelId(channel.Number, subHost, defaultSubHost.Value),
                                          deviceName, DeviceType);
        }

        // Resolves the source address of the described device channel
        public Address? ClosePartition(MenuItemDictionaryActivityQueue device, out String errorMessage)
        {
            errorMessage = null;
            // A description of any other device type is rejected before any driver lookup.
            if(!ChangeVector.Contains(device.Type))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                                       "Device Type not supported (Type: \"{0}\")", device.Type);
                return null;
            }

            // A name ending in CompensatedSuffix counts as compensated, and the last occurrence of
            // the suffix is removed: "Stage A (Comp)" becomes "Stage A".
            Boolean isCompensated = device.Name.EndsWith(CompensatedSuffix);
            String driverName = isCompensated ? device.Name.Remove(device.Name.LastIndexOf(CompensatedSuffix, StringComparison.Ordinal)) : device.Name;

            // Among drivers with the stripped name, takes the first whose compensated status
            // agrees with the suffix, so "Stage A" and "Stage A (Comp)" resolve to different
            // drivers even when both are named "Stage A".
            var driver = GetDriversByName(driverName).FirstOrDefault(candidate => isCompensated == compensatedClassifications.Contains(candidate.DanteDeviceClassification.Name));
            if(driver == null)
            {
                traceSource.TraceEvent(TraceEventType.Information,
                                       0,
                                       "No Device Driver found (Name: \"{0}\")", device.Name);
                // The only failure in this method that fills errorMessage; every other failure
                // leaves it null.
                errorMessage = device.Name + " not found";
                return null;
            }

            var defaultSubHost = GetSupportedSubHost(driver);
            if(defaultSubHost == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                                       "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")",
                                       device.Name, driver.DanteDeviceClassification.UserFriendlyName);
                return null;
            }

            int channelNumber;
            SubHostId subHost;
            if(!ParseChannelId(device.Id, defaultSubHost.Value, out channelNumber, out subHost))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Failed to parse ChannelID \"{0}\"", device.Id);
                return null;
            }

            // Finds the channel by its Number within the parsed sub-host, matching how DeleteStub
            // wrote the ID.
            var channel = driver.GetDeviceIOCollection(subHost).Inputs.ToList()
                .FirstOrDefault(io => io.Number == channelNumber);
            if(channel == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")", subHost, channelNumber,
                    driver.DanteDeviceClassification.UserFriendlyName, device.Name);
                return null;
            }

            return channel.ParameterisedNetDomain.Address;
        }
        #endregion
    }

    /// <summary>
    /// Does the same two-way translation for MADI bulk IO devices, where a channel is identified
    /// only by its position among the host's input domains.
    /// </summary>
    internal class DriveConverterActivityQueue : AssemblyActivityQueue
    {
        #region Private fields

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MadiSourceTranslator");

        #endregion

        #region Constructors

        public DriveConverterActivityQueue()
        {
        }

        #endregion

        #region Private Members

        private const String DeviceType = "MADI";
        #endregion

        #region Public Properties

        public string[] ChangeVector
        {
            get { return new[] {DeviceType}; }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Exact, case-sensitive name match over all bulk IO drivers; the first match wins.
        /// </summary>
        private BulkIODeviceDriver GetDriverByName(String name)
            => DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
                .Where(driver => driver.Name.Equals(name))
                .FirstOrDefault();

        private BulkIODeviceDriver GetDriverByAddress(Address address)
        {
            // The address may have been redirected, so the original domain is looked up first, and
            // the driver chosen is the first whose host address nests it.
            var originalDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(address);

            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
                .FirstOrDefault(driver => driver.NetHost.Address.Nests(originalDomain.Address));
        }

        /// <summary>
        /// IDs are 1-based: list position 0 is written as "1".
        /// </summary>
        private String BuildChannelId(Int32 channelIndex)
        {
            return (channelIndex + 1).ToString();
        }
		
        /// <summary>
        /// Turns a 1-based ID back into a list position, so "1" gives 0 and "0" gives -1; only a
        /// non-numeric ID fails here, leaving channelIndex at -1.
        /// </summary>
        private bool ParseChannelId(String descriptor, out Int32 channelIndex)
        {
            channelIndex = -1;
            Int32 channelNumber;
            if(!Int32.TryParse(descriptor, out channelNumber))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                       "Cannot parse channel index (ID: \"{0}\")", descriptor);
                return false;
            }

            channelIndex = channelNumber - 1;
            return true;
        }
        #endregion

        #region Public Methods
        public MenuItemDictionaryActivityQueue DeleteStub(Address address, out String errorMessage)
        {
            errorMessage = null;
            var driver = GetDriverByAddress(address);
            if(driver == null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "No Device Driver found (Address: \"{0}\")", address);
                return null;
            }

            // Only a BulkIODevicesHost exposes the input domains that channel IDs count through.
            var bulkHost = driver.Host as BulkIODevicesHost;

            if(bulkHost == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address,
                    driver.Classification.UserFriendlyName);
                return null;
            }

            // The channel's position among InputDomains, found by comparing with the address as
            // passed in rather than with the original domain.
            var channelIndex =
                bulkHost.InputDomains.ToList().FindIndex(domain => domain.Address.Equals(address));

            if(channelIndex < 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve channel from \"{0}\" (Address: \"{1}\")", driver.Classification.UserFriendlyName, address);
                return null;
            }

            return new MenuItemDictionaryActivityQueue(BuildChannelId(channelIndex), driver.Name, DeviceType);
        }

        public Address? ClosePartition(MenuItemDictionaryActivityQueue device, out String errorMessage)
        {
            errorMessage = null;
            if(!ChangeVector.Contains(device.Type))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "Device Type not supported (Type: \"{0}\")", device.Type);
                return null;
            }

            var driver = GetDriverByName(device.Name);
            if(driver == null)
            {
                traceSource.TraceEvent(TraceEventType.Information,
                    0,
                    "No Device Driver found (Name: \"{0}\")", device.Name);
                errorMessage = device.Name + " not found";
                return null;
            }

            var bulkHost = driver.Host as BulkIODevicesHost;

            if(bulkHost == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", device.Name,
                    driver.Classification.UserFriendlyName);
                return null;
            }

            Int32 channelIndex;
            if (!ParseChannelId(device.Id, out channelIndex))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Failed to parse ChannelID \"{0}\"", device.Id);
                return null;
            }

            // ElementAtOrDefault gives null for a position outside the list, including the -1 from
            // ID "0", and the null check below reports it instead of throwing.
            var domain = bulkHost.InputDomains.ElementAtOrDefault(channelIndex);

            if(domain == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")", device.Id,
                    driver.Classification.UserFriendlyName, device.Name);
                return null;
            }

            return domain.Address;
        }
        #endregion
    }
}
