/*
 * Named offsets into card control memory. Values 0 to 13 are consecutive, and the later ones are
 * spread out, such as the two fitted I/O card firmware version slots at 30 and 110.
 */
namespace RouterCard
{
    internal enum CardControlMemoryAddresses
    {
        parentName = 0,
        lastSyncObject = 1,
        nextWrapper = 2,
        containerSet = 3,
        previousNode = 4,
        optionsPosition = 5,
        propStore = 6,
        timerEnabled = 7,
        activeQuery = 8,
        Fitted1IOCardPresenceLocation = 9,
        Fitted1IOCardLocation = 10,
        Fitted2IOCardPresenceLocation = 11,
        Fitted2IOCardLocation = 12,
        firstGenerator = 13,
        firstContainer = 20,
        Fitted1IOCardFirmwareVersionLocation = 30,
        managerInitialized = 95,
        Fitted2IOCardFirmwareVersionLocation = 110,
        keywordsCount = 189,
        windowDisposed = 190,
        cancelToken = 510,
        handlerEnabled = 830
    }
}
