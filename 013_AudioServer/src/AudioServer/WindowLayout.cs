/*
 * Enum of nine values numbered 0 to 8; its first five names match NodeContext, but converting
 * between the two needs an explicit cast.
 */
namespace AudioServer;

internal enum WindowLayout
{
    nameToken,
    reasonCount,
    syncObjectLength,
    activeKeywords,
    activeNames,
    colorEnabled,
    reasonInstance,
    keywords,
    firstId
}
