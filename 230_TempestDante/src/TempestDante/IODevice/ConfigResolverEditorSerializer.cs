/*
 * Tears down a Dante device driver in a fixed order. DeviceDriverDestroyer first asks
 * DeviceDriverDisintegrator to detach the driver from ConMon, metering and receive-channel
 * subscriptions. It then removes the driver from the shared device host and disposes it. For each
 * call the disintegrator creates a short-lived Disintegration object that holds the driver and
 * services, runs three steps, and drops its references when the using block ends.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceDriverDestroyer
    {
        private readonly DeviceDriverDisintegrator disintegrator;

        [ImportingConstructor]
        private DeviceDriverDestroyer(
            DeviceDriverDisintegrator deviceDriverDisintegrator)
        {
            disintegrator = deviceDriverDisintegrator;
        }

        public void TearDownDeviceDriver(DanteDeviceDriver deviceDriver)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "TearDownDeviceDriver({0}).", deviceDriver);
            // Disintegration runs before Dispose because its steps still read the driver's
            // RenraTroDeviceHost, DanteDeviceId and Name.
            this.disintegrator.DisintegrateDevice(deviceDriver);
            RemoveFromHost(deviceDriver);
            deviceDriver.Dispose();
        }

        private void RemoveFromHost(DanteDeviceDriver deviceDriver)
        {
            // The removal uses the DeferDuringEnumeration policy of the host's device collection
            // rather than an immediate removal.
            DanteDevicesHost.Instance.HostedDevices.Remove(deviceDriver, DeviceCollection.RemovalPolicy.DeferDuringEnumeration);
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer");
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceDriverDisintegrator
    {
        private readonly DeploymentSetEditorSerializer conMon;

        [ImportingConstructor]
        private DeviceDriverDisintegrator(
            DeploymentSetEditorSerializer conMonServices)
        {
            conMon = conMonServices;
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", SourceLevels.Information);

        public void DisintegrateDevice(DanteDeviceDriver deviceDriver)
        {
            // The using block disposes the session even if a step throws, clearing its references
            // to the driver and services.
            using (var session = new Disintegration(deviceDriver, conMon))
            {
                session.Disintegrate();
            }
        }

        private sealed class Disintegration : DisposableObject
        {
            private DanteDeviceDriver deviceDriver;
            private DeploymentSetEditorSerializer conMon;

            public Disintegration(DanteDeviceDriver driver, DeploymentSetEditorSerializer conMonServices)
            {
                deviceDriver = driver;
                conMon = conMonServices;
            }

            /// <summary>
            /// Steps run in this order, and an exception in one skips the rest; the error and
            /// warning paths below only trace and return, so the later steps still run.
            /// </summary>
            public void Disintegrate()
            {
                DisintegrateRenraTroDevice();
                RemoveFromMetering();
                UnsubscribeReceiveChannels();
            }

            private void DisintegrateRenraTroDevice()
            {
                // Drivers that do not implement the protocol have nothing to remove from ConMon.
                if (!deviceDriver.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
                {
                    return;
                }

                // A driver that claims the protocol but has no device object is traced as an error
                // and skipped, rather than passing null to RemoveDevice.
                var device = deviceDriver.RenraTroDeviceHost.DisconnectPage;
                if (device == null)
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Device undergoing disintegration implements PRIRORA ConMon protocol but has no PRIRORA COnMon Device object ({0}).",
                        deviceDriver);
                    return;
                }

                // A false result from RemoveDevice is only traced as a warning; teardown
                // continues.
                if (!conMon.QuoteResource.RemoveDevice(device))
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0, "DisintegrateDevice({0}): Failed to disintegrate device.", deviceDriver);
                }
            }

            private void RemoveFromMetering()
            {
                // When the metering server is not started, there is nothing to remove.
                if (!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                MeteringServer.Instance.RemoveDevice(deviceDriver.DanteDeviceId);
            }

            private void UnsubscribeReceiveChannels()
            {
                // The unsubscribe is issued only when QuoteTreeNode is true and targets receive
                // channels by the driver's name.
                if (conMon.QuoteTreeNode)
                {
                    conMon.ConMonClient.DeviceChannelSubscriber
                        .Unsubscribe(
                            new SolteRen.ConMon.SubscriptionRequest(
                                SolteRen.ConMon.ChannelType.Receive,
                                deviceDriver.Name));
                }
            }

            /// <summary>
            /// Managed references are released only on explicit disposal, and the finally block
            /// makes sure base disposal runs even if clearing fails.
            /// </summary>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        deviceDriver = null;
                        conMon = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
    }
}
