namespace PRIRORA.ViewModel.ConsoleConfig
{
	/// <summary>
	/// Processing types for a given format
	/// </summary>
	public enum ProcessingTypeName
	{
		/// <summary>
		/// Full
		/// </summary>
		Full,

		/// <summary>
		/// Dry Mix Processing
		/// </summary>
		Dry,

		/// <summary>
		/// Reference Mix Processing
		/// </summary>
		Other,

		/// <summary>
		/// Solo
		/// </summary>
		Solo,
	}
}
