/*
 * Public enum running from -1 through 15; nextPropStore takes -1, so the remaining names start at
 * zero.
 */
namespace AudioEngine {
	public enum XmlFileOptions {
		nextPropStore = -1,
		syncObjectCache = 0,
		activeManager = 1,
		wrapperDisposed = 2,
		firstName = 3,
		filterInitialized = 4,
		timerInstance = 5,
		firstKeywords = 6,
		outputLength = 7,
		handlerDisposed = 8,
		lastUri = 9,
		idHandle = 10,
		nextLock = 11,
		line = 12,
		syncObjectAvailable = 13,
		queryInstance = 14,
		userDataToken = 15
	}
}
