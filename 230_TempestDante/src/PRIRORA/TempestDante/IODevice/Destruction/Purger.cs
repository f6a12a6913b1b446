using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

// ReSharper disable once CheckNamespace

namespace PRIRORA.TempestDante.IODevice.Destruction
{
    /// <summary>
    ///     A service for purging <see cref="DanteDeviceDriver" /> instances from the system.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class Purger
    {
        private readonly DeviceDriverDestroyer destroyer;

        [ImportingConstructor]
        private Purger(DeviceDriverDestroyer destroyer)
        {
            this.destroyer = destroyer;

            // Subscribed for the life of the shared part so devices are purged when their network
            // host unregisters.
            NetManager.Instance.Domains.DomainUnregistered += OnDomainUnregistered;
        }

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource(@"TempestDante.IODevice.Destruction.Purger", SourceLevels.Information);


        /// <summary>
        ///     Helper to return a user-readable device name with ID.
        /// </summary>
        private static string Describe(DanteDeviceDriver deviceDriver)
        {
            // Drivers without an ID show "no ID", so log lines never contain an empty bracket.
            return string.Format(@"driver for Dante device ""{0}"" ({1})", deviceDriver.Name,
                deviceDriver.DeviceId ?? @"no ID");
        }

        /// <summary>
        ///     Attempt to purge devices with a given (partial or whole) name.
        /// </summary>
        /// <param name="fullOrPartialDeviceName">A full or partial device name, case-insensitively matching.</param>
        /// <param name="resolvedName">
        ///     The resolved device name corresponding to <paramref name="fullOrPartialDeviceName" />. If more
        ///     than one device matches, this will be the last device name resolved.
        /// </param>
        /// <returns>The number of devices purged from the system.</returns>
        public uint PurgeDevicesByName(string fullOrPartialDeviceName, out string resolvedName)
        {
            resolvedName = string.Empty;
            uint purgedCount = 0;

            // The second argument is passed as true here; matching follows the lookup's rules for
            // partial names.
            foreach (var deviceDriver in DeviceDriverLookup.Instance.GetDeviceDrivers(fullOrPartialDeviceName,
                         true))
            {
                resolvedName = deviceDriver.Name;
                // Online devices are still counted as resolved, so resolvedName can be set even
                // when the count is zero.
                if (deviceDriver.NodeNetworkStatus == NodeNetworkStatus.Online)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, @"Not removing {0} because it is still online.",
                        Describe(deviceDriver));
                    continue;
                }

                if (PurgeDevice(deviceDriver))
                {
                    purgedCount++;
                }
            }

            return purgedCount;
        }

        /// <summary>
        ///     Attempt to purge all devices that are offline.
        /// </summary>
        /// <returns>The number of devices successfully purged.</returns>
        public int PurgeAllDevicesNotOnline()
        {
            return (from device in
                    (from candidate in DeviceDriverLookup.Instance.AllDevices where candidate.NodeNetworkStatus != NodeNetworkStatus.Online select candidate).ToArray()
                select PurgeDevice(device)).Count(purged => purged);
        }

        /// <summary>
        ///     Attempt to purge a device with the provided device driver.
        /// </summary>
        /// <param name="deviceDriver">The driver corresponding to the device to purge.</param>
        /// <returns>True if the device was purged, otherwise false.</returns>
        public bool PurgeDevice(DanteDeviceDriver deviceDriver)
        {
            // This always returns true; failures inside the teardown surface as exceptions, not as
            // false.
            Log.TraceEvent(TraceEventType.Information, 0, @"Removing {0}.", Describe(deviceDriver));

            destroyer.TearDownDeviceDriver(deviceDriver);
            return true;
        }

        private void PurgeDeviceOnHost(HostID hostId)
        {
            var address = new Address(hostId);
            // Only the first driver on the host is purged; other drivers on the same host stay.
            var deviceDriver = DeviceDriverLookup.Instance.AllDevices.FirstOrDefault(device =>
            {
                var host = device.NetHost;
                // NetHost is cast to Domain, so a host of any other type throws here.
                return host != null && ((Domain)host).Address.Equals(address);
            });

            //If there's no matching device drivers, then it's OK
            if (deviceDriver == null)
            {
                return;
            }

            Log.TraceEvent(TraceEventType.Information, 0, @"Automatically purging {0} from the system.",
                Describe(deviceDriver));

            PurgeDevice(deviceDriver);
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            var address = e.Item;
            // Only host-ID addresses map to a device host; other unregistrations are ignored.
            if (!address.IsHostID)
            {
                return;
            }

            PurgeDeviceOnHost(address.HostID);
        }
    }
}
