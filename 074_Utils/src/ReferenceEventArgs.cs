/*
 * Nine named values, Handler through Lock, numbered 0 to 8 by default.
 */
namespace PRIRORA.UtilsLib
{
    public enum ReferenceEventArgs
    {
        Handler,
        Generator,
        UserData,
        Uri,
        Values,
        Color,
        LastId,
        LastColor,
        Lock
    }
}
