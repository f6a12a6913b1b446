/*
 * Identifies one of two networks; Primary is the default value zero.
 */
namespace PRIRORA.DanteDotNet.Network
{
    public enum NetworkId
    {
        Primary,
        Secondary
    }
}
