/*
 * Routes a newly added translating OSC device to one of three instance managers, chosen by its
 * device type. Each matching branch hands the device over and stops, and any other device type is
 * ignored.
 */
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner.DbSoundscape;
using PRIRORA.OscControl.Assigner.LISA;
using PRIRORA.OscControl.Assigner.Spacemap;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
    public class OscDeviceRegistrationHandler : Singleton<OscDeviceRegistrationHandler>
    {
        public void HandleDeviceAdded(
            TranslatingOscDevice device,
            OscDeviceType deviceType)
        {
            if (deviceType == OscDeviceType.Lisa)
            {
                LisaInstanceManager.Instance.HandleLisaDeviceRegistered(device);
                return;
            }

            if (deviceType == OscDeviceType.Spacemap)
            {
                SpacemapInstanceManager.Instance.HandleSpacemapDeviceRegistered(device);
                return;
            }

            if (deviceType == OscDeviceType.DbSoundscape)
            {
                // The last branch needs no return. A type that matches none of the checks falls
                // through and nothing is done.
                DbSoundscapeInstanceManager.Instance.HandleDbSoundscapeDeviceRegistered(device);
            }
        }
    }
}
