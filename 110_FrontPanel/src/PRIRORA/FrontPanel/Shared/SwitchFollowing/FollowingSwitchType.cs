namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
	/// <summary>
	/// Signal-of-interest switch selection
	/// </summary>
	public enum FollowingSwitchType
	{
		/// <summary>
		/// Select Multiplier
		/// </summary>
		Select,
		/// <summary>
		/// Solo Multiplier
		/// </summary>
		Solo,
		/// <summary>
		/// AFL Multiplier
		/// </summary>
		Afl,
		/// <summary>
		/// PFL Multiplier
		/// </summary>
		Pfl,
		/// <summary>
		/// Query Multiplier
		/// </summary>
		Query
	}
}
