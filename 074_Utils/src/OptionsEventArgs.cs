namespace Utils
{
	/// <summary>
	/// Specifies three option values.
	/// </summary>
	public enum OptionsEventArgs
	{
		/// <summary>
		/// Values run contiguously from zero to two with no gaps.
		/// </summary>
		currentCategory = 0,

		generatorHeader = 1,

		filterInitialized = 2,
	}
}
