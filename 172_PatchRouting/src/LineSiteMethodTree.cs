/*
 * Translates between the address of a MADI bulk IO input channel and a bookmark holding a 1-based
 * channel number, the driver's name and the type "MADI". OrderToolbar goes from address to
 * bookmark by finding the driver whose host domain encloses the address, then the channel's
 * position among that host's input domains. CopyConnection reverses this by finding the driver by
 * name and taking the input domain at the parsed position. Both log and return null at the first
 * failed step, and only an unknown driver name in CopyConnection fills error.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace PatchRouting
{
    /// <summary>
    ///     Patch source translator implementation for <see cref="BulkIO.BulkIODeviceDriver" />.
    /// </summary>
    internal class LineSiteMethodTree : BookmarkTypeMethodTree
    {
        /// <summary>
        /// Sole type CopyConnection accepts and the type stamped on every bookmark OrderToolbar
        /// creates.
        /// </summary>
        private const string MadiType = "MADI";

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("MadiSourceTranslator");

        /// <summary>
        ///     The <see cref="BulkIO.BulkIODevicesHost" /> classifications supported by this translator.
        /// </summary>
        public string[] DisconnectBitmap => new[] { MadiType };

        /// <summary>
        /// Returns the first bulk IO driver whose name matches exactly (string.Equals is ordinal
        /// and case-sensitive), or null when none does.
        /// </summary>
        private BulkIODeviceDriver FindDriverByName(string name)
        {
            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
                                .Where(driver => ((DeviceDriverBase) driver).Name.Equals(name))
                                .FirstOrDefault();
        }

        private BulkIODeviceDriver FindDriverByAddress(Address address)
        {
            // Matching uses the original domain from the redirector, not the address as given, so
            // a redirected address is compared against the domain it came from.
            var originalDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(address);

            // NetHost is cast rather than tested, so each bulk IO driver's NetHost is expected to
            // be a Domain; the first one whose address nests the original domain's address wins.
            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
                                .FirstOrDefault(driver => ((Domain) ((DeviceDriverBase) driver).NetHost).Address.Nests(originalDomain.Address));
        }

        /// <summary>
        /// Bookmark channel numbers are 1-based: input index 0 is written as "1", index 7 as "8".
        /// </summary>
        private string FormatChannelIndex(int channelIndex)
        {
            return (channelIndex + 1).ToString();
        }

        /// <summary>
        /// Inverse of FormatChannelIndex, so "1" gives index 0; a non-numeric ID logs an error and
        /// returns false with index -1, while "0" or negative numbers parse to negative indices.
        /// </summary>
        private bool TryParseChannelIndex(string channelId, out int channelIndex)
        {
            channelIndex = -1;

            if (!int.TryParse(channelId, out var channelNumber))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Cannot parse channel index (ID: \"{0}\")", channelId);

                return false;
            }

            channelIndex = channelNumber - 1;
            return true;
        }

        /// <summary>
        ///     Converts the <see cref="Address" /> of a channel within the <see cref="BulkIODevicesHost" /> to a
        ///     human-readable string.
        ///     <para>
        ///     The <paramref name="address" /> is expected to be a logical device + channel route endpoint of the form
        ///     (00/XX/01/YY...) where XX is the <see cref="BulkIO.BulkIODevicesHost" /> component number.
        ///     </para>
        /// </summary>
        /// <param name="address"> 
        ///     The logical <see cref="SolraLor.Address" /> of the channel component with format 00/XX/01/YY... where XX is 
        ///     the <see cref="BulkIO.BulkIODevicesHost" /> component number; typically the root <see cref="SolraLor.Domains.Io" /> 
        ///     interface (<see cref="BulkIO.MadiRxInput" />)..
        /// </param>
        /// <param name="error"> Error, if any </param>
        /// <returns> A <see cref="MemoryOptionsMethodTree" /> representing the device driver iff it is found. </returns>
        public MemoryOptionsMethodTree OrderToolbar(Address address,
                                                    out string error)
        {
            error = null;

            // A missing driver is logged only as information, unlike the later failures, which are
            // logged as errors.
            var driver = FindDriverByAddress(address);

            if (driver == null)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "No Device Driver found (Address: \"{0}\")", address);
                return null;
            }

            // The host has to be a BulkIODevicesHost because its InputDomains order is what
            // defines the channel numbers.
            if (!(driver.Host is BulkIODevicesHost host))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")",
                    address, driver.Classification.UserFriendlyName);

                return null;
            }

            // The address must equal an input domain's own address exactly; any other address
            // gives -1. If it equals the third input domain, index 2 becomes ID "3".
            var channelIndex = host.InputDomains
                                   .ToList()
                                   .FindIndex(domain => domain.Address.Equals(address));

            if (channelIndex < 0)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Failed to retrieve channel from \"{0}\" (Address: \"{1}\")",
                    driver.Classification.UserFriendlyName, address);

                return null;
            }

            return new MemoryOptionsMethodTree(FormatChannelIndex(channelIndex), driver.Name, MadiType);
        }

        public Address? CopyConnection(MemoryOptionsMethodTree bookmark, out string error)
        {
            error = null;
            
            // The type check runs first, so bookmarks of other device types are declined without
            // searching the drivers.
            if (! DisconnectBitmap.Contains(bookmark.Type))
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "Device Type not supported (Type: \"{0}\")", bookmark.Type);

                return null;
            }

            var driver = FindDriverByName(bookmark.Name);

            if (driver == null)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    "No Device Driver found (Name: \"{0}\")", bookmark.Name);

                // The only failure that fills error, giving the caller a message naming the
                // missing device.
                error = bookmark.Name + @" not found";

                return null;
            }

            if (!(driver.Host is BulkIODevicesHost host))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")",
                    bookmark.Name, driver.Classification.UserFriendlyName);

                return null;
            }

            if (!TryParseChannelIndex(bookmark.Id, out var channelIndex))
            {
                Log.TraceEvent(TraceEventType.Error, 0, 
                    "Failed to parse ChannelID \"{0}\"", bookmark.Id);

                return null;
            }

            // ElementAtOrDefault yields null both past the end of the inputs and for the negative
            // indices that IDs of 0 or below produce, so each such case ends in the logged failure
            // below.
            var channel = host.InputDomains.ElementAtOrDefault(channelIndex);

            if (channel == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, 
                    "Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")",
                    bookmark.Id, driver.Classification.UserFriendlyName, bookmark.Name);

                return null;
            }

            return channel.Address;
        }
    }
}
