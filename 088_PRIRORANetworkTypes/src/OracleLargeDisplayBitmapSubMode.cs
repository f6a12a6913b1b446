/*
 * Defines a single bitmap sub-mode, ShowLogo, with explicit value 0.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OracleLargeDisplayBitmapSubMode
    {
        ShowLogo = 0
    }
}
