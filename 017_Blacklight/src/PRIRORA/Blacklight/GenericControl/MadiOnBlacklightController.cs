using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight.GenericControl
{
    public class MadiOnBlacklightController : MadiPortRangeController
    {
        /**************************************************************************************************/

        public MadiOnBlacklightController(MadiPortRangeDriver madiPortRangeDriver, DeviceManager deviceManager = null) 
            : base(madiPortRangeDriver, deviceManager)
        { }

        /**************************************************************************************************/

        public void ApplyDeviceType(BlacklightDeviceType blacklightDeviceType)
        {
            switch (blacklightDeviceType)
            {
                case BlacklightDeviceType.None:
                    ApplyNoneDeviceType();
                    break;

                case BlacklightDeviceType.Single:
                    ApplySingleDeviceType();
                    break;

                case BlacklightDeviceType.Twin:
                    ApplyTwinDeviceType();
                    break;

                case BlacklightDeviceType.HCInternal:
                // Both register types share one handler.
                case BlacklightDeviceType.HcSrcInternal:
                    ApplyHcInternalDeviceType();
                    break;

                // Device types not listed here get the same call as ApplyNoneDeviceType and
                // ApplyHcInternalDeviceType, so an unrecognised type never turns reporting on for any port.
                default:
                    DisableAllMadiPortStatusReporting();
                    break;
            }
        }

        private void ApplyNoneDeviceType()
        {
            DisableAllMadiPortStatusReporting();
        }

        private void ApplySingleDeviceType()
        {
            foreach (var madiPortController in PrimaryMadiPortControllers)
            {
                madiPortController.EnableStatusReporting();
            }

            // Secondary ports are switched off here, not just left alone, because an earlier
            // ApplyTwinDeviceType call may have enabled them. In this mode only primary ports report.
            foreach (var madiPortController in SecondaryMadiPortControllers)
            {
                madiPortController.DisableStatusReporting();
            }
        }
        private void ApplyTwinDeviceType()
        {
            foreach (var madiPortController in AllMadiPortControllers)
            {
                madiPortController.EnableStatusReporting();
            }
        }

        private void ApplyHcInternalDeviceType()
        {
            DisableAllMadiPortStatusReporting();
        }


    }


}
