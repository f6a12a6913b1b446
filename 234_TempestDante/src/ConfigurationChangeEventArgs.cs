/*
 * Event data that adds a second DanteDeviceDriver, passed as oldDevice, to the configuration ID
 * and device held by ConfigurationEventArgs, all fixed at construction.
 */
namespace PRIRORA.TempestDante.
  IODevice.OfflineSetup.Implementation
{
    public class ConfigurationChangeEventArgs :
      ConfigurationEventArgs
    {
        private readonly DanteDeviceDriver oldDevice;

        public ConfigurationChangeEventArgs(
          int configUId,
          DanteDeviceDriver device,
          DanteDeviceDriver oldDevice ) :
          base( configUId, device )
        {
            // Kept exactly as given, with no null check.
            this.oldDevice = oldDevice;
        }

        public DanteDeviceDriver OldDevice
        {
            get
            {
                return this.oldDevice;
            }
        }
    }
}
