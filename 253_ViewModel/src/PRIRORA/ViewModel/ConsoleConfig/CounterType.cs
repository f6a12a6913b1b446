namespace PRIRORA.ViewModel.ConsoleConfig
{
	/// <summary>
	/// DAE Snapshot processing modes
	/// </summary>
	public enum CounterType
	{
		/// <summary>
		/// Dynamic automation and snapshot total recall
		/// </summary>
		Total,

		/// <summary>
		/// Dynamic automation and snapshot pre-fade recall
		/// </summary>
		Pre,

		/// <summary>
		/// Dynamic automation and snapshot post-fade recall
		/// </summary>
		Post
	}
}
