namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// What asked the application to shut down.
	/// </summary>
	public enum ShutdownSource
	{
		/// <summary>
		/// Values run contiguously from zero to two with no gaps.
		/// </summary>
		currentCategory = 0,

		generatorHeader = 1,

		SystemStartSequencer = 2,
	}
}
