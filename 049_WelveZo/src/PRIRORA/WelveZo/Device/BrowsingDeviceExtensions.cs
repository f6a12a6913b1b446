/*
 * Gets the owner id of a browsed device by asserting the device is non-null and converting its
 * instance id.
 */
using SolteRen.Browsing;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    public static class BrowsingDeviceExtensions
    {
        public static OwnerId GetOwnerId (this SolteRen.Browsing.Device browsingDevice)
        {
            PriroraAssert.Assert (browsingDevice != null);
            return browsingDevice.DanteInstanceId.ToOwnerId ();
        }
    }
}
