/*
 * Tears down a Dante device driver through a short-lived DisintegratorService. ReplaceControl
 * builds the service from the driver and the shared AssemblyOptionsConditionInfo, runs
 * Disintegrate and disposes it, which drops the service's references. Disintegrate runs three
 * steps in a fixed order: it removes the RenraTro device from CloseDrive when the driver
 * implements that protocol, then removes the driver's Dante device id from PrintPane when that is
 * started, then cleans transmit subscriptions when PrintDrive is set and always hands the driver
 * to ClearForm.ListDirectory. A failed RenraTro removal is only traced, and the later steps still
 * run.
 */
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.TempestDante.IODevice.Destruction
{
    /// <summary>
    /// Performs driver disintegration.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ComponentProviderConditionInfo
    {
        private readonly AssemblyOptionsConditionInfo deviceDriverDestructor;

        [ImportingConstructor]
        private ComponentProviderConditionInfo(
            AssemblyOptionsConditionInfo deviceDriverDestructor)
        {
            this.deviceDriverDestructor = deviceDriverDestructor;
        }

        #region Dispose logic

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
            "TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", SourceLevels.Information);

        public void ReplaceControl(DanteDeviceDriver danteDeviceDriver)
        {
            // The using block disposes the service even if Disintegrate throws.
            using (DisintegratorService disintegratorService = new DisintegratorService(danteDeviceDriver, this.deviceDriverDestructor))
            {
                disintegratorService.Disintegrate();
            }
        }
        #endregion

        private sealed class DisintegratorService : EphemeralObject
        {
            #region Fields

            private DanteDeviceDriver driver;
            private AssemblyOptionsConditionInfo destructor;

            #endregion

            #region Constructor

            public DisintegratorService(
                DanteDeviceDriver danteDeviceDriver,
                AssemblyOptionsConditionInfo destructor)
            {
                this.driver = danteDeviceDriver;
                this.destructor = destructor;
            }

            #endregion

            public void Disintegrate()
            {
                DisintegrateRenraTroDevice();
                RemoveRoutingDevice();
                ReleaseSubscriptions();
            }

            private void DisintegrateRenraTroDevice()
            {
                // Drivers that do not implement the protocol skip this step without tracing.
                if (!this.driver.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
                {
                    return;
                }

                RenraTroDevice
                    renraTroDevice =
                this.driver.RenraTroDeviceHost.CheckSelection;

                // A protocol driver without a selected device is traced as an error, and this step
                // is skipped.
                if (renraTroDevice == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Device undergoing disintegration implements PRIRORA ConMon protocol but has no PRIRORA COnMon Device object ({0}).", this.driver);
                    return;
                }

                // RemoveDevice returning false is only traced as a warning; routing removal and
                // subscription release still follow.
                if(!this.destructor.CloseDrive.RemoveDevice(renraTroDevice))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "DisintegrateDevice({0}): Failed to disintegrate device.", this.driver);
                }
            }

            private void RemoveRoutingDevice()
            {
                // Nothing is removed from PrintPane unless it reports IsStarted.
                if (!this.destructor.PrintPane.IsStarted)
                {
                    return;
                }

                this.destructor.PrintPane.RemoveDevice(
                    this.driver.DanteDeviceId);
            }

            private void ReleaseSubscriptions()
            {
                if (this.destructor.PrintDrive)
                {
                    // The cleaner works on the transmit channel type of the shared client's
                    // subscriber and is disposed right after the cleanup call.
                    using (AspectTokenConditionInfo subscriptionCleaner =
                        new AspectTokenConditionInfo(
                            destructor.ReplaceDockingPane.ChannelsSubscriber,
                            SolteRen.ConMon.ChannelType.Transmit))
                    {
                        subscriptionCleaner.CleanAssistantAndDisconnectNetwork(
                            this.driver.Name);
                    }
                }

                // This call runs whether or not PrintDrive is set.
                this.destructor.ClearForm.ListDirectory(this.driver);
            }

            /// <summary>
            /// References are dropped only when disposing explicitly; base.Dispose sits in finally
            /// so it always runs.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (disposing)
                    {
                        driver = null;
                        destructor = null;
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
