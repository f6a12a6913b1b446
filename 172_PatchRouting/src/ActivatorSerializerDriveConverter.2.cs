/*
 * Translates between the network address of a Dante device input and an entry holding a channel
 * ID, device name and the type "Dante", in both directions. DisposeStream goes from address to
 * entry: it finds the driver on the address's host, picks a default sub-host, locates the input
 * with that exact address and writes its number as the channel ID. BatchBuildEmulator reverses
 * this: it checks the type, strips the compensated suffix to find the driver, parses the channel
 * ID against the same default sub-host and returns the address of the input with that number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PatchRouting
    {
    /// <summary>
    /// <see cref="PackageDesignerDriveConverter"/> implementation for converting Profile entries into ACS
    /// network <see cref="Address"/>es.
    /// </summary>
    /// <seealso cref="PackageDesignerDriveConverter"/>
    internal class ActivatorSerializerDriveConverter : PackageDesignerDriveConverter
        {

        /// <summary>
        /// Stamped on every entry DisposeStream builds, and the only type BatchBuildEmulator
        /// accepts.
        /// </summary>
        private const string DeviceType = "Dante";

        /// <summary>
        /// Appended to the driver name for compensated classifications and stripped again on the
        /// way back; the leading space is part of the match.
        /// </summary>
        private const string CompensatedSuffix = " (Comp)";

        /// <summary>
        /// The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteSourceTranslator");

        /// <summary>
        /// A new one-element array is built on each read.
        /// </summary>
        public string[] QuoteActivity
            {
            get { return new[] { DeviceType }; }
            }

        /// <summary>
        /// Searched in order by FindSupportedSubHost, and the first sub-host with any input becomes
        /// the default sub-host.
        /// </summary>
        private readonly SubHostId[] supportedSubHosts = { SubHostId.Audio, SubHostId.Audio };

        /// <summary>
        /// Compared with the classification's Name by exact string equality, so case and spelling
        /// must match exactly.
        /// </summary>
        private readonly string[] compensatedClassifications = { "8 I/O Dante Stage Box (Compensated)", "16 In Dante Stage Box (Compensated)" };

        #region Find Device Driver by name

        /// <summary>
        /// Finds the <see cref="DanteDeviceDriver"/>s by name.
        /// </summary>
        /// <param name="name">Name of the device driver.</param>
        /// <returns>Device drivers.</returns>
        private IEnumerable<DanteDeviceDriver> FindDriversByName(string name)
            {
            // May yield several drivers; BatchBuildEmulator takes the first that also matches the
            // compensated flag.
            return DeviceDriverLookup.Instance.GetDeviceDrivers(name, false);
            }
        #endregion Find Device Driver by name

        #region Find Device SubHost

        /// <summary>
        /// Returns the first listed sub-host whose input collection exists and is non-empty;
        /// otherwise it traces an error and returns null.
        /// </summary>
        private SubHostId? FindSupportedSubHost(DanteDeviceDriver driver)
            {
            // Precondition: callers have already rejected a missing driver.
            PriroraAssert.Assert(driver != null);

            foreach (SubHostId subHost in supportedSubHosts)
                {
                DeviceIOCollection collection = driver.GetDeviceIOCollection(subHost);
                // The null-conditional chain yields bool?, so the comparison with true treats a
                // missing collection or missing Inputs as having no inputs.
                if (collection?.Inputs?.Any() == true)
                    return subHost;
                }

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")",
                                  driver.DanteDeviceClassification.UserFriendlyName, driver.Name);

            return null;
            }
        #endregion Find Device SubHost

        #region Find Device Driver by host

        /// <summary>
        /// Finds the <see cref="DanteDeviceDriver"/>s by host.
        /// </summary>
        /// <param name="host">Host of the device driver.</param>
        /// <returns>Device drivers on the host.</returns>
        private IEnumerable<DanteDeviceDriver> FindDriversByHost(HostID host)
            {
            // Lazy filter on the host ID alone, so every driver on that host matches and
            // DisposeStream keeps only the first.
            return DeviceDriverLookup.Instance.AllDevices.Where(driver => driver.NetHost.Address.HostID == host);
            }
        #endregion Find Device Driver by host

        #region Source string builder

        /// <summary>
        /// Channels on the default sub-host are written as the bare number, and other sub-hosts as
        /// their description followed by a single space and the number.
        /// </summary>
        private string BuildChannelId(int port, SubHostId subHost, SubHostId defaultSubHost)
            {
            // With default Audio, an Audio port 5 becomes "5"; a port 5 on any other sub-host
            // becomes its description, a space and "5".
            string prefix = (subHost == defaultSubHost) ? string.Empty : subHost.ToDescription();

            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(prefix))
                builder.Append(prefix).Append(' ');
            builder.Append(port);

            return builder.ToString();
            }
        #endregion Source string builder

        #region Destination string builder

        /// <summary>
        /// Splitting on spaces, one piece means a bare number on the default sub-host; otherwise
        /// the first piece names the sub-host and the last is the number. It traces an error and
        /// returns false if either part fails to parse.
        /// </summary>
        private bool ParseChannelId(string channelId, SubHostId defaultSubHost, out int port, out SubHostId subHost)
            {
            // Assigned first so the out value is set on every return path, including the failures.
            subHost = defaultSubHost;

            var splitted = channelId.Split(' ');
            string proposedSubHost = splitted.Length == 1 ? null : splitted.First();
            string proposedPort = splitted.Last();

            if (!int.TryParse(proposedPort, out port))
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", proposedPort, channelId);
                return false;
                }

            // An empty first piece keeps the default: " 5" splits into "" and "5", giving port 5
            // on the default sub-host.
            if (!string.IsNullOrEmpty(proposedSubHost) && !proposedSubHost.TryGetEnumValue(out subHost))
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")", proposedSubHost, channelId);
                return false;
                }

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
            // Never set to anything but null in this direction.
            message = null;

            DanteDeviceDriver driver = FindDriversByHost(srcAddress.HostID).FirstOrDefault();
            if (driver == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", srcAddress);
                return null;
                }

            // A compensated driver named "Stage" becomes "Stage (Comp)", so it can be told apart
            // from an uncompensated driver with the same name.
            bool isCompensated = compensatedClassifications.Contains(driver.DanteDeviceClassification.Name);
            string driverName = driver.Name + (isCompensated ? CompensatedSuffix : string.Empty);

            // Taken from the driver, not from the address; it only decides whether the channel ID
            // gets a sub-host prefix.
            SubHostId? defaultSubHost = FindSupportedSubHost(driver);
            if (defaultSubHost == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", srcAddress, driver.DanteDeviceClassification.UserFriendlyName);
                return null;
                }

            SubHostId subHost = (SubHostId)srcAddress.SubHost;
            // An absent collection becomes an empty list, so the lookup below fails cleanly
            // instead of throwing.
            List<DeviceIO> allDevices = driver.GetDeviceIOCollection(subHost)?.Inputs?.ToList() ?? new List<DeviceIO>();

            // Matches on full address equality; when nothing matches, index is -1 and the error
            // trace reports channel -1.
            int index = allDevices.FindIndex(dev => dev.ParameterisedNetDomain.Address.Equals(srcAddress));
            DeviceIO port = index >= 0 ? allDevices.ElementAtOrDefault(index) : null;
            if (port == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")",
                                      subHost, index, driver.DanteDeviceClassification.UserFriendlyName, srcAddress);
                return null;
                }

            // The ID uses the input's Number rather than its list position, because
            // BatchBuildEmulator looks inputs up by Number.
            return new BookmarkDictionaryDriveConverter(BuildChannelId(port.Number, subHost, defaultSubHost.Value), driverName, DeviceType);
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

            // "Stage (Comp)" becomes "Stage"; cutting at the last occurrence removes only the
            // trailing suffix.
            bool isCompensated = entry.Name.EndsWith(CompensatedSuffix);
            string modifiedName = isCompensated ? entry.Name.Remove(entry.Name.LastIndexOf(CompensatedSuffix, StringComparison.Ordinal)) : entry.Name;
            // Requires the candidate's compensated status to agree with the suffix, so the plain
            // and compensated names each resolve to their own driver.
            DanteDeviceDriver driver = FindDriversByName(modifiedName).FirstOrDefault(candidate => isCompensated == compensatedClassifications.Contains(candidate.DanteDeviceClassification.Name));

            if (driver == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", entry.Name);
                message = entry.Name + " not found";
                return null;
                }

            // Needed before parsing, because a bare-number channel ID means this sub-host.
            SubHostId? defaultSubHost = FindSupportedSubHost(driver);
            if (defaultSubHost == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", entry.Name, driver.DanteDeviceClassification.UserFriendlyName);
                return null;
                }

            int port;
            SubHostId subHost;
            if (!ParseChannelId(entry.Id, defaultSubHost.Value, out port, out subHost))
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", entry.Id);
                return null;
                }

            // Matches the Number written by BuildChannelId; yields null if the sub-host has no
            // collection or no input with that number.
            DeviceIO dev = driver.GetDeviceIOCollection(subHost)?.Inputs?.ToList().FirstOrDefault(io => io.Number == port);
            if (dev == null)
                {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")",
                                      subHost, port, driver.DanteDeviceClassification.UserFriendlyName, entry.Name);
                return null;
                }

            // Returns the address DisposeStream would have started from, completing the round
            // trip.
            return dev.ParameterisedNetDomain.Address;
            }
        #endregion Destination Translation
        }
    }
