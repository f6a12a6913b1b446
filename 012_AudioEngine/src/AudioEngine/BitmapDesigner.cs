/*
 * Internal enum numbering eleven names 0 through 10; the names match ResourceQueue field names.
 */
namespace AudioEngine {
internal enum BitmapDesigner {
nextPropStore = 0,
syncObjectCache = 1,
activeManager = 2,
wrapperDisposed = 3,
firstName = 4,
filterInitialized = 5,
timerInstance = 6,
firstKeywords = 7,
outputLength = 8,
handlerDisposed = 9,
lastUri = 10
}
}
