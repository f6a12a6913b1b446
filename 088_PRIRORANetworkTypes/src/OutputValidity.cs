/*
 * Defines byte-sized validity states from OutputValidUnknown = 0 to FullIntensityFlash = 3.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OutputValidity : byte
    {
        OutputValidUnknown = 0,
        OutputInvalid,
        OutputValid,
        FullIntensityFlash
    };
}
