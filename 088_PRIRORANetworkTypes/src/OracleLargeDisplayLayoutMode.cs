/*
 * Defines layout modes Bitmap = 0 and Console = 1, with Message at 0x80 and ScreenSaver one above
 * at 0x81.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OracleLargeDisplayLayoutMode
    {
        Bitmap = 0,
        Console = 1,
        Message = 0x80,
        ScreenSaver = Message + 1
    };
}
