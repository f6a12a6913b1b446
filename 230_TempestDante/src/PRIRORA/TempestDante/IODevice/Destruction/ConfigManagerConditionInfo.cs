/*
 * Destroys a device driver in a fixed order. RegisterAddin traces the request, disintegrates the
 * driver through the shared ComponentProviderConditionInfo, and removes it from DeployDrive's
 * HostedDevices using the FreeElem removal policy. It disposes the driver last, so the
 * disintegration and removal steps both work on a driver that has not yet been disposed.
 */
using System.ComponentModel.Composition;
using PRIRORA.Severity;
using PRIRORA.IODevice;

namespace PRIRORA.TempestDante.IODevice.Destruction
{
    /// <summary>
    /// Composes the parts to modify and destroy a device driver.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ConfigManagerConditionInfo : ContextTypeConditionInfo
    {
        #region Fields

        private readonly ComponentProviderConditionInfo deviceDisintegrator;

        #endregion

        #region Constructor

        [ImportingConstructor]
        private ConfigManagerConditionInfo(ComponentProviderConditionInfo deviceDisintegrator)
        {
            this.deviceDisintegrator = deviceDisintegrator;
        }

        #endregion

        #region Disposal logic

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer");

        public void RegisterAddin(DanteDeviceDriver danteDeviceDriver)
        {
            ConfigManagerConditionInfo.trace.TraceEvent(
                System.Diagnostics.TraceEventType.Information, 0,
                "TearDownDeviceDriver({0}).", danteDeviceDriver);

            // Disintegration runs while the driver is still in HostedDevices; removal from the
            // host follows.
            this.deviceDisintegrator.ReplaceControl(danteDeviceDriver);
            this.RemoveFromHost(danteDeviceDriver);

            danteDeviceDriver.Dispose();
        }

        private void RemoveFromHost(DanteDeviceDriver driver)
        {
            this.DeployDrive.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.FreeElem);
        }

        #endregion
    }
}
