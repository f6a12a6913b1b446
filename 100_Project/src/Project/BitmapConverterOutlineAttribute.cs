/*
 * Internal enumeration whose two members, lockCache and lastLog, take the default values 0 and 1.
 */
namespace Project
{
    internal enum BitmapConverterOutlineAttribute
    {
        lockCache,
        lastLog
    }
}
