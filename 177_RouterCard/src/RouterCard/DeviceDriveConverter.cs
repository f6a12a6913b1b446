/*
 * Declares an internal enum whose members are partly numbered implicitly and partly given fixed
 * values.
 */
namespace RouterCard
{
    enum DeviceDriveConverter
    {
        nameToken,
      reasonCount,
       syncObjectLength,
       activeKeywords,
       activeNames,
       colorEnabled,
       reasonInstance,
       keywords,
       firstId,
       parentData,
       wrapperCache,
       handlerAvailable,
       wrapperLength,
       optionsCache,
       /// <summary>
       /// The implicit members above run from 0 (nameToken) to 13 (optionsCache), so 14 through 19
       /// go unused.
       /// </summary>
       nextKeywords = 20,
        nameInstance = 30,
      windowCollection = 95,
         generatorList = 110,
        managerList = 189,
        uriInitialized = 190,
        activeSyncObject = 510,
        lockInitialized = 830
    }
}
