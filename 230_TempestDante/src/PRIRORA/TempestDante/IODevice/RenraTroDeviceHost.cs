/*
 * Bridges a DanteDeviceDriver to the ConMon layer. The constructor reads the driver's attributes
 * once, to learn whether it implements the RenraTro protocol and which versions it supports, and
 * it subscribes to the driver's name changes. ChangeConfigAndAddCommand must run first: it asks
 * the gateway for an online or offline device and keeps it when it is a RenraTroDevice.
 * RebuildDeviceAndAddCommand then composes that device from parameters gathered from the driver
 * and from each of its DanteDeviceIO. Name changes are copied onto the stored device, and Dispose
 * unsubscribes and drops both references.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Annotations;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Host implementation that serves (amongst other things) as an adapter to SSLs' (Shared
    /// Codebase) ConMon facilities.
    /// </summary>
    public class RenraTroDeviceHost : ConMonDeviceHost
    {
        /// <summary>
        /// Stays null until ChangeConfigAndAddCommand runs, and is set back to
        /// null on dispose.
        /// </summary>
        public RenraTroDevice m_renraTroDevice;

        /// <summary>
        /// Never null, because the constructor puts in an empty array when the driver carries no
        /// VersionsAttribute.
        /// </summary>
        private readonly Version[] m_supportedVersions;
        /// <summary>
        /// Captured once in the constructor and exposed as DeviceImplementsConMonProtocol, which
        /// gates both build methods.
        /// </summary>
        private readonly bool m_deviceImplementsRenraTroProtocol;

        private DanteDeviceDriver m_deviceDriver;

        public RenraTroDeviceHost(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            m_deviceDriver = deviceDriver;

            m_deviceImplementsRenraTroProtocol = DeviceSupportsRenraTroProtocol(m_deviceDriver);
            // DeviceSupportedVersions yields null when the attribute is absent, so the empty-array
            // fallback keeps every later use free of null checks on this field.
            m_supportedVersions = DeviceSupportedVersions(m_deviceDriver) ?? new Version[0];

            // Removed again in Dispose, since the subscription lets the driver's event keep this
            // host reachable.
            m_deviceDriver.NameChanged += UpdateConMonDeviceName;
        }

        private static bool DeviceSupportsRenraTroProtocol(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            return DeviceSpecificationAttribute.GetValue<bool>(device, (DeviceSpecificationAttribute b) => b.ImplementsRenraTroProtocol);
        }

        private static Version[] DeviceSupportedVersions(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null);

            // The trailing null is the value handed back when the driver has no VersionsAttribute.
            return AttributeHelpers.GetValueFromAttribute<VersionsAttribute, Version[]>(device, (VersionsAttribute a) => a.Versions, null);
        }

        public override ConMonDevice ConMonDevice
        {
            // Null until ChangeConfigAndAddCommand runs, and it stays null if the gateway built a
            // ConMonDevice that is not a RenraTroDevice.
            get { return m_renraTroDevice; }
        }

        public override bool DeviceImplementsConMonProtocol
        {
            get { return m_deviceImplementsRenraTroProtocol; }
        }

        internal virtual Version[] SupportedVersions
        {
            // Each call returns a fresh copy, so callers cannot alter the host's stored array.
            get { return (Version[]) m_supportedVersions.Clone(); }
        }

        /// <summary>
        /// Lazily yields the driver's own builder first and then one builder per DanteDeviceIO, in
        /// enumeration order, skipping nulls. Each enumeration calls the getters afresh.
        /// </summary>
        private IEnumerable<IBuildsRenraTroDeviceParameters> RenraTroDeviceParameters
        {
            get
            {
                var deviceParametersBuilder = m_deviceDriver.GetRenraTroDeviceParametersBuilder();

                if (deviceParametersBuilder != null)
                {
                    yield return deviceParametersBuilder;
                }

                foreach (var deviceIOParametersBuilder in m_deviceDriver.DanteDeviceIO
                    .Select(deviceIO => deviceIO.GetRenraTroDeviceParametersBuilder())
                    .WhereNotNull())
                {
                    yield return deviceIOParametersBuilder;
                }
            }
        }

        internal override bool ChangeConfigAndAddCommand(ConMonMessagingGateway conMonGateway, Client localClient)
        {
            PriroraAssert.Assert(conMonGateway != null);
            PriroraAssert.Assert(localClient != null);

            // Returning false here builds nothing and leaves m_renraTroDevice as it was.
            if (!DeviceImplementsConMonProtocol)
            {
                return false;
            }

            var supportedVersions = SupportedVersions;

            // Duplicate versions in the array collapse into a single entry.
            var supportedVersionsHashSet = supportedVersions != null
                ? new HashSet<Version>(supportedVersions)
                : new HashSet<Version>();

            var constructionArguments =
                new PriroraDeviceConstructionArguments(m_deviceDriver.Name, localClient, supportedVersionsHashSet, m_deviceDriver);

            var deviceId = m_deviceDriver.DanteDeviceId;

            // A driver without a DanteDeviceId gets an offline device.
            var device = deviceId != null
                ? conMonGateway.BuildOnlineDevice(deviceId, constructionArguments)
                : conMonGateway.BuildOfflineDevice(constructionArguments);

            // The as cast stores null when the gateway returns another device type, yet the method
            // still reports true.
            m_renraTroDevice = device as RenraTroDevice;

            return true;
        }

        /// <summary>
        /// Composes into the device that ChangeConfigAndAddCommand stored; does nothing while
        /// there is none.
        /// </summary>
        internal override void RebuildDeviceAndAddCommand()
        {
            if (!DeviceImplementsConMonProtocol)
            {
                return;
            }

            // Null parameters are filtered out before keying by Id. ToDictionary throws if two
            // builders produce parameters with the same ComponentId, for example the same
            // parameter id and number.
            m_renraTroDevice?.Compose(
                (from parametersBuilder in RenraTroDeviceParameters
                 from parameter in parametersBuilder.BuildRenraTroDeviceParameters()
                 where parameter != null
                 select parameter)
                .ToDictionary<RenraTroDeviceParameter, ComponentId, RenraTroDeviceComponent>(p => p.Id, p => p));
        }

        /// <summary>
        /// Process requests to update the displayed Device name in a C# / DotNet friendly way.
        /// </summary>
        private void UpdateConMonDeviceName(object sender, System.EventArgs e)
        {
            // Copied to a local so that the null check and the assignment act on the same
            // reference.
            var device = m_renraTroDevice;

            if (device != null)
            {
                // The cast relies on the constructor having subscribed only to a
                // DanteDeviceDriver's NameChanged.
                device.Name = ((DanteDeviceDriver) sender).Name;
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    var deviceDriver = m_deviceDriver;

                    if (deviceDriver != null)
                    {
                        deviceDriver.NameChanged -= UpdateConMonDeviceName;
                    }

                    m_deviceDriver = null;

                    m_renraTroDevice = null;
                }
            }
            finally
            {
                // Placed in finally so that base cleanup runs even if unsubscribing throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
