using System;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.BulkIO;

namespace PatchRouting
    {
    /// <summary>
    /// <see cref="PackageDesignerDriveConverter"/> implementation for converting Profile entries into ACS
    /// network <see cref="Address"/>es.
    /// </summary>
    /// <seealso cref="PackageDesignerDriveConverter"/>
    class MenuScopeDriveConverter : PackageDesignerDriveConverter
        {
        /// <summary>
        /// Device type string written into exported entries and required on imported ones.
        /// </summary>
        private const string DeviceType = "MADI";

        /// <summary>
        /// The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MadiSourceTranslator");

        public string[] QuoteActivity
            {
            get { return new[] { DeviceType }; }
            }

        #region Find Device Driver by name

        /// <summary>
        /// Finds the <see cref="BulkIODeviceDriver"/> by name.
        /// </summary>
        /// <param name="name">Name of the device driver.</param>
        /// <returns>Device driver.</returns>
        private BulkIODeviceDriver FindDriverByName(string name)
            {
            // Uses an exact, case-sensitive name match, and the first match wins.
            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>().Where(driver => driver.Name.Equals(name)).FirstOrDefault();
            }
        #endregion Find Device Driver by name

        #region Find Device Driver by Address

        /// <summary>
        /// Finds the <see cref="BulkIODeviceDriver"/> by <see cref="Address"/>.
        /// </summary>
        /// <param name="driverAddress"><see cref="Address"/> of the device driver.</param>
        /// <returns>Device driver.</returns>
        private BulkIODeviceDriver FindDriverByAddress(Address driverAddress)
            {
            // Converts a redirected address back to its original domain before looking it up,
            // since driver host addresses are matched against the original.
            var originalAddress = NetManager.Instance.Domains.Redirector.GetOriginalDomain(driverAddress);

            // Nests means the driver's host address contains the channel address, so any channel
            // address finds the device that owns it.
            return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>().
                        Where(driver => driver.NetHost.Address.Nests(originalAddress.Address)).FirstOrDefault();
            }
        #endregion Find Device Driver by Address

        #region Source string builder

        /// <summary>
        /// Builds the channel ID string.
        /// </summary>
        /// <param name="port">Channel number.</param>
        /// <returns>Channel number in string format.</returns>
        private string BuildChannelId(int port)
            {
            // Zero-based list positions become 1-based IDs, so position 0 is exported as "1".
            return (port + 1).ToString(); // Convert to 1-indexed
            }
        #endregion Source string builder

        #region Destination string builder

        private bool ParseChannelId(string channelId, out int port)
            {
            port = -1;
            int channelNumber;
            if (!int.TryParse(channelId, out channelNumber))
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot parse channel index (ID: \"{0}\")", channelId);
                return false;
                }

            // "1" becomes 0. A "0" or a negative ID gives a negative port, which
            // ElementAtOrDefault turns into null, and that is reported as a missing channel.
            port = channelNumber - 1; // Convert to 0-indexed
            return true;
            }
        #endregion Destination string builder

        #region Source Translation

        /// <summary>
        /// Finds the name of the device from a specified <see cref="Address"/>.
        /// </summary>
        /// <param name="srcAddress"><see cref="Address"/> of the device.</param>
        /// <returns>Name of the device.</returns>
        public BookmarkDictionaryDriveConverter DisposeStream(Address srcAddress, out string message)
            {
            message = null;

            BulkIODeviceDriver driver = FindDriverByAddress(srcAddress);
            if (driver == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", srcAddress);
                return null;
                }

            BulkIODevicesHost host = driver.Host as BulkIODevicesHost;
            if (host == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", srcAddress, driver.Classification.UserFriendlyName);
                return null;
                }

            // The channel ID is the position in InputDomains, so the export and import only agree
            // while that order stays the same.
            int port = host.InputDomains.ToList().FindIndex(dev =>  dev.Address.Equals(srcAddress));
            if (port < 0)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve channel from \"{0}\" (Address: \"{1}\")", driver.Classification.UserFriendlyName, srcAddress);
                return null;
                }

            return new BookmarkDictionaryDriveConverter(BuildChannelId(port), driver.Name, DeviceType);
            }
        #endregion Source Translation

        #region Destination Translation

        /// <summary>
        /// Finds the <see cref="Address"/> of the device from a specified name and Id of the device.
        /// </summary>
        /// <param name="entry"><see cref="BookmarkDictionaryDriveConverter"/> of the device.</param>
        /// <returns><see cref="Address"/> of the device; otherwise null.</returns>
        public Address? BatchBuildEmulator(BookmarkDictionaryDriveConverter entry, out string message)
            {
            message = null;

            if (!QuoteActivity.Contains(entry.Type))
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", entry.Type);
                return null;
                }

            BulkIODeviceDriver driver = FindDriverByName(entry.Name);
            if (driver == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", entry.Name);
                message = entry.Name + " not found";
                return null;
                }

            BulkIODevicesHost host = driver.Host as BulkIODevicesHost;
            if (host == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", entry.Name, driver.Classification.UserFriendlyName);
                return null;
                }

            int port;
            if (!ParseChannelId(entry.Id, out port))
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", entry.Id);
                return null;
                }

            Domain dev = host.InputDomains.ElementAtOrDefault(port);
            if (dev == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")", entry.Id, driver.Classification.UserFriendlyName, entry.Name);
                return null;
                }

            return dev.Address;
            }
        #endregion Destination Translation
        }
    }
