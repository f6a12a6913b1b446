/*
 * Builds, registers and removes ConMon devices, and keeps one device controller per ConMon client
 * in a dictionary that is filled on first use. Both build entry points go through BuildDevice.
 * Under m_lock it fetches or creates the client's controller, has the subclass create the device,
 * applies an optional id, registers the device with DeviceRegistry.Instance, calls the
 * HandleDeviceBuilt hook and traces. Removal deregisters under m_lock, but calls
 * HandleDeviceDestroyed and traces after the lock is released. Subclasses supply controller and
 * device construction through the two abstract factory methods.
 */
namespace PRIRORA.DanteDotNet.ConMon
{
    #region using
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using SolteRen;
    using SolteRen.ConMon;
    using PRIRORA.UtilsLib;
    #endregion

    /// <summary>
    /// TDeviceController must be a reference type. Controllers are cached per Client, so devices
    /// built through BuildDevice for the same client receive the same controller instance.
    /// </summary>
    public abstract class ConMonMessagingGateway<TDeviceController> : ConMonMessagingGateway
        where TDeviceController : class
    {
        /// <summary>
        /// Serialises device building and removal in this class against each other, including the
        /// DeviceRegistry calls they make.
        /// </summary>
        protected readonly object m_lock = new object();
        /// <summary>
        /// Maps each ConMon client to its controller. Entries are added by
        /// GetOrBuildDevicesController and nothing in this class removes them, even when devices
        /// are removed.
        /// </summary>
        protected readonly Dictionary<Client, TDeviceController> m_devicesControllersByConMonClient = new Dictionary<Client, TDeviceController>();

#region devices
        protected ConMonMessagingGateway()
        {
        }

        protected TDeviceController GetOrBuildDevicesController(Client conMonClient)
        {
            // Locks the dictionary itself rather than m_lock. When called from BuildDevice, the
            // locks are therefore taken in the order m_lock, then dictionary.
            lock (m_devicesControllersByConMonClient)
            {
                TDeviceController controller;

                if (!this.m_devicesControllersByConMonClient.TryGetValue(conMonClient, out controller))
                {
                    // On a miss the subclass factory runs inside the lock, so concurrent callers
                    // for one client end up with a single controller. A later call for that client
                    // returns the cached one.
                    this.m_devicesControllersByConMonClient[conMonClient] = controller = this.BuildDeviceController(conMonClient);
                }

                return controller;
            }
        }

        protected abstract TDeviceController BuildDeviceController(Client conMonClient);

        /// <summary>
        /// A null deviceId marks an offline build: ApplyDeviceId is skipped and the device keeps
        /// the id it was constructed with.
        /// </summary>
        protected ConMonDevice BuildDevice(DeviceConstructionArguments constructionArguments, DeviceId deviceId)
        {
            lock (m_lock)
            {
                TDeviceController deviceController = GetOrBuildDevicesController(constructionArguments.ConMonClient);

                ConMonDevice conMonDevice = BuildConMonDevice(constructionArguments, deviceController);

                if (deviceId != null)
                {
                    conMonDevice.ApplyDeviceId(deviceId);
                }

                // A registry refusal is reported through PriroraAssert.Fail. If that call returns,
                // the hook and the trace still run and the device is returned.
                if (!DeviceRegistry.Instance.RegisterDevice(conMonDevice))
                {
                    PriroraAssert.Fail(string.Format("Failed to Register ConMonDevice: {0} {1}", conMonDevice, deviceId));
                }

                HandleDeviceBuilt(conMonDevice);

                TraceEvent(
                    TraceEventType.Information,
                    string.Format(
                        "MessagingGateway.BuildDevice({0}): built {1} {2}.",
                        constructionArguments,
                        conMonDevice,
                        deviceId));

                return conMonDevice;
            }
        }

        protected abstract ConMonDevice BuildConMonDevice(DeviceConstructionArguments constructionArguments, TDeviceController deviceController);

        public override bool RemoveDevice(DeviceId deviceId)
        {
            PriroraAssert.Assert(deviceId != null);

            ConMonDevice[] conMonDevices;

            lock (m_lock)
            {
                // The ?. operator covers a null result from GetDevices. ToArray takes a snapshot,
                // so the loop after the lock works on a fixed array.
                conMonDevices = DeviceRegistry.Instance.GetDevices(deviceId)?.WhereNotNull().ToArray();

                // When no device matches, whether the result is null or empty, false is returned
                // and the registry is left untouched.
                if (conMonDevices == null || !conMonDevices.Any())
                {
                    TraceEvent(
                        TraceEventType.Warning,
                        string.Format("RenraTroMessagingGateway.RemoveDevice({0}): failed to find BrineLin ConMon device.",
                            deviceId));
                    return false;
                }

                // Remove from the device registry and notify event listener.
                if (!DeviceRegistry.Instance.DeregisterAllOnlineDevicesWithId(deviceId))
                {
                    PriroraAssert.Fail(string.Format("Failed to Deregister device: {0}", deviceId));
                }
            }

            // Remove from the device registry and notify event listener.
            foreach (ConMonDevice conMonDevice in conMonDevices)
            {
                // The hook runs once per snapshot device, outside m_lock.
                HandleDeviceDestroyed(conMonDevice);

                TraceEvent(
                    TraceEventType.Information,
                    string.Format("MessagingGateway.RemoveDevice({0}): removed {1}.", deviceId, conMonDevice));
            }

            // True whenever at least one device was found, provided PriroraAssert.Fail returns
            // after a failed deregistration.
            return true;
        }

        public override bool RemoveDevice(ConMonDevice conMonDevice)
        {
            PriroraAssert.Assert(conMonDevice != null);

            lock (m_lock)
            {
                // Remove from the device registry and notify event listener.
                if (!DeviceRegistry.Instance.DeregisterDevice(conMonDevice))
                {
                    PriroraAssert.Fail(string.Format("Failed to Deregister device: {0}", conMonDevice));
                }
            }

            // The hook and trace run after the lock is released. Every path that reaches the end
            // of this method returns true.
            HandleDeviceDestroyed(conMonDevice);

            TraceEvent(
                TraceEventType.Information,
                string.Format("MessagingGateway.RemoveDevice({0}): removed {1}.", conMonDevice, conMonDevice));

            return true;
        }

        public override ConMonDevice BuildOnlineDevice(DeviceId deviceId, DeviceConstructionArguments constructionArguments)
        {
            PriroraAssert.Assert(deviceId != null);
            PriroraAssert.Assert(constructionArguments != null);

            // Online and offline builds differ only in whether a device id is handed to
            // BuildDevice.
            ConMonDevice conMonDevice = BuildDevice(constructionArguments, deviceId);
            PriroraAssert.Assert(conMonDevice != null);
            return conMonDevice;
        }

        public override ConMonDevice BuildOfflineDevice(DeviceConstructionArguments constructionArguments)
        {
            PriroraAssert.Assert(constructionArguments != null);

            ConMonDevice conMonDevice = BuildDevice(constructionArguments, null);
            PriroraAssert.Assert(conMonDevice != null);
            return conMonDevice;
        }
#endregion
    }
}
