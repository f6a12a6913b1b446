/*
 * Address sites with explicit, non-contiguous numeric values; sites 34 through 38 are the ones the
 * EmulatorTreeSymbolSite table uses.
 */
namespace PRIRORA.IOCard
{
  internal enum PaneListSymbolSite
  {
    activeSession = 0,
    parentLock = 2,
    optionsCache = 18,
    managerCollection = 34,
    valuesPosition = 35,
    firstPath = 36,
    timerDisposed = 37,
    rootCategory = 38,
    nameCount = 49,
    logCache = 50,
    currentCaption = 51,
    propStoreList = 52,
    lastUrl = 53,
    valuesID = 54,
  }
}
