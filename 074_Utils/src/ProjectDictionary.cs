/*
 * Nine modes that Symbol.ViewTextFile maps to sets of characters to strip.
 */
namespace PRIRORA.UtilsLib
{
    public enum ProjectDictionary
    {
        lastLine,
        userDataID,
        fontID,
        rootHandler,
        firstGenerator,
        timerInstance,
        lastData,
        keywordsList,
        parentLock
    }
}
