namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Specifies nine builder values.
	/// </summary>
	public enum BuilderList
	{
		/// <summary>
		/// Values run contiguously from zero to eight with no gaps.
		/// </summary>
		currentCategory = 0,

		generatorHeader = 1,

		filterInitialized = 2,

		firstUserData = 3,

		pathDisposed = 4,

		optionsCache = 5,

		fontEnabled = 6,

		categoryEnabled = 7,

		activeName = 8,
	}
}
