/*
 * Removes a Dante device driver from the connection environment, undoing what
 * ToolbarTypeBuilderType sets up. SearchDevice wraps a short-lived DeviceDisintegration that runs
 * three removal steps in a fixed order: the device's ConMon instance, then its metering
 * registration, then the references held for browsed devices. A failed ConMon removal is only
 * traced, so the later steps still run. TextFileSetBuilderType calls this before it removes the
 * driver from the hosted devices and disposes it.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.WelveZo.Device;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using SolteRen.ConMon;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    internal sealed class LineEditorBuilderType
    {
        private readonly ConnectionCollectionBuilderType environment;

        [ImportingConstructor]
        private LineEditorBuilderType(ConnectionCollectionBuilderType connectionEnvironment)
        {
            environment = connectionEnvironment;
        }

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource(
            "TempestDante.IODevice.Destruction.DeviceDriverDisintegrator",
            warnOnTracingSwitchNotBeingFound: true
            );

#pragma warning disable IDE0009
        public void SearchDevice(DanteDeviceDriver deviceDriver)
        {
            // The using block clears the disintegration's references to the driver and the
            // environment even if a step throws.
            using(var disintegration = new DeviceDisintegration(deviceDriver, this.environment))
            {
                disintegration.Disintegrate();
            }
        }

        private sealed class DeviceDisintegration : EphemeralObject
        {
            private DanteDeviceDriver device;
            private ConnectionCollectionBuilderType environment;

            public DeviceDisintegration(DanteDeviceDriver deviceDriver, ConnectionCollectionBuilderType connectionEnvironment)
            {
                device = deviceDriver;
                environment = connectionEnvironment;
            }

            public void Disintegrate()
            {
                RemoveRenraTroDevice();
                RemoveFromMetering();
                RemoveBrowsedReferences();
            }

            /// <summary>
            /// Remove ConMon instances for devices that implement PRIRORA's ConMon protocol
            /// </summary>
            private void RemoveRenraTroDevice()
            {
                // Only drivers that implement the ConMon protocol have a ConMon device to remove.
                // If such a driver's DeleteFunction is null, an error is traced and nothing is
                // removed.
                if (device.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
                {
                    var dev = device.RenraTroDeviceHost.DeleteFunction;
                    if (dev != null)
                    {
                        // A false result goes to both the local tracer and the system events
                        // trace, but disintegration carries on.
                        if (!environment.ChangeActivator.RemoveDevice(dev))
                        {
                            tracer.TraceEvent(TraceEventType.Warning, 0, "DisintegrateDevice({0}): Failed to disintegrate device.", device);
                            PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to disintegrate driver for Dante device \"{0}\".", device.Name);
                        }
                    }
                    else
                        tracer.TraceEvent(TraceEventType.Error, 0, "Device undergoing disintegration implements PRIRORA ConMon protocol but has no PRIRORA COnMon Device object ({0}).", device);
                }
            }

            private void RemoveFromMetering()
            {
                // This mirrors ChannelMeteringConfiguration, which only connects metering while
                // the Dante network is started. When the network is not running, there is nothing
                // to remove.
                if (environment.SplitNetwork.IsStarted == false)
                {
                    return;
                }

                environment.SplitNetwork.RemoveDevice(device.DanteDeviceId);
            }

            private void RemoveBrowsedReferences()
            {
                // Client-level ConMon references are cleared by device name only when
                // BatchBuildPartition is set. FreeTemplate.CheckBookmark runs in every case.
                if (environment.BatchBuildPartition)
                {
                    using (var _ = new ControlSiteBuilderType(environment.PrintPage.ChannelsSubscriber, ChannelType.Rx))
                    {
                        _.EnableDatabaseAndClearCommand(device.Name);
                    }
                }
                environment.FreeTemplate.CheckBookmark(device);
            }

            protected override void Dispose(bool disposing)
            {
                // Nulling the fields drops the references once the steps are over, and the finally
                // block makes sure base disposal still runs.
                try
                {
                    if(disposing)
                    {
                        device = null;
                        environment = null;
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
    }
}
