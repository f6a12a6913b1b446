/*
 * Tears down one Dante device driver: each LoadActivity call wraps the driver and the injected
 * DiskProviderActivityService in a new Disintegration, runs it and disposes it. Run removes the
 * driver's RenraTro device from PrintToolbar, then its Dante device from BuildAddin, then
 * unregisters the driver from ListActivity. Problems in the first step are traced rather than
 * thrown.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AssemblyActivityService
    {
        private readonly DiskProviderActivityService
            context;

        [ImportingConstructor]
        private AssemblyActivityService(DiskProviderActivityService context)
        {
            this.context = context;
        }

        /// <summary>
        /// The Information level lets the Error and Warning events below through.
        /// </summary>
        private static readonly SeverityTraceSource
            trace =
                new SeverityTraceSource(
                    "TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", System.Diagnostics.SourceLevels.Information);

        public void LoadActivity(DanteDeviceDriver danteDeviceDriver)
        {
            // The using block disposes the Disintegration even if a step throws, which drops its
            // references to the driver and context.
            using (var disintegration = new Disintegration(danteDeviceDriver, context))
            {
                disintegration.Run();
            }
        }

        private sealed class Disintegration : DisposableObject
        {
            private DanteDeviceDriver
                deviceDriver;

            private DiskProviderActivityService
                context;

            public Disintegration(DanteDeviceDriver danteDeviceDriver,
                DiskProviderActivityService context)
            {
                deviceDriver = danteDeviceDriver;
                this.context = context;
            }

            public void Run()
            {
                // Steps run in this fixed order, and an exception in one skips the ones after it.
                RemoveRenraTroDevice();
                RemoveDanteDevice();
                UnregisterDriver();
            }

            private void RemoveRenraTroDevice()
            {
                // Drivers whose device does not use the RenraTro protocol have nothing to remove
                // in this step.
                if (!deviceDriver.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
                {
                    return;
                }


                var renraTroDevice = deviceDriver.RenraTroDeviceHost.DeployDockingPane;
                if (renraTroDevice == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Device undergoing disintegration implements PRIRORA ConMon protocol but has no PRIRORA COnMon Device object ({0}).",
                        deviceDriver);
                    return;
                }

                // A false return from RemoveDevice is only logged as a warning, so teardown goes
                // on to the next step.
                if (!context.PrintToolbar.RemoveDevice(renraTroDevice))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                        "DisintegrateDevice({0}): Failed to disintegrate device.",
                        deviceDriver);
                }
            }

            private void RemoveDanteDevice()
            {
                // Skipped until BuildAddin is started; the device is then removed by the driver's
                // DanteDeviceId.
                if (!context.BuildAddin.IsStarted)
                {
                    return;
                }

                context.BuildAddin.RemoveDevice(deviceDriver.DanteDeviceId);
            }

            private void UnregisterDriver()
            {
                // Only when DisposeProject is set, a transmitter SymbolHelperActivityService is
                // created, called with the driver's name and disposed at once.
                if (context.DisposeProject)
                {
                    using (var subscription = new SymbolHelperActivityService(context.RegisterNetwork.ChannelsSubscriber,
                        ChannelType.TRANSMITTER))
                    {
                        subscription.BuildStreamAndClonePane(deviceDriver.Name);
                    }
                }

                context.ListActivity.UnregisterResource(deviceDriver);
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    // References are cleared only on explicit disposal, and base.Dispose runs in
                    // the finally block even if clearing fails.
                    if (canDisposeManagedResources)
                    {
                        deviceDriver = null;
                        context = null;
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
