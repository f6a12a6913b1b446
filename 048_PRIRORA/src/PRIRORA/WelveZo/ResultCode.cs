/*
 * Result codes: Ok is 0, and the seven failures count up implicitly from 1 to 7.
 */
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.WelveZo
{
    [OriginalFeature]
    public enum ResultCode
    {
        Ok = 0,
        BadParameterId,
        BadVersion,
        BadChannel,
        BadValue,
        BadRange,
        Disabled,
        DeviceProtected
    }
}
