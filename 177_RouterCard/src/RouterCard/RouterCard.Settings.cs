/*
 * Declares an enum of integer constants that run 0 to 13 in order, then jump to sparse values from
 * 20 to 830.
 */
namespace RouterCard
{
	internal enum PaneTokenConditionInfo
	{
		activeManager,
		wrapperSet,
		outputDisposed,
		optionsCollection,
		/// <summary>
		/// The first four members take 0 to 3 implicitly, so this explicit 4 continues the sequence
		/// with no gap or duplicate.
		/// </summary>
		windowHeader = 4,
		childContainer = 5,
		linePosition = 6,
		activeLine = 7,
		nextHandler = 8,
		reasonSet = 9,
		currentCaption = 10,
		lastContainer = 11,
		filterSet = 12,
		previousNames = 13,
		wrapperHeader = 20,
		timerHeader = 30,
		keywordsToken = 95,
		firstKeywords = 110,
		nodeLength = 189,
		currentLock = 190,
		queryDisposed = 510,
		childValues = 830,
	}
}
