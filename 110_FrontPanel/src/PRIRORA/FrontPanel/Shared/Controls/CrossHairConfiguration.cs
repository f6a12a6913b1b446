namespace PRIRORA.FrontPanel.Shared.Controls
{
	/// <summary>
	/// Indicates well-known screen configurations
	/// </summary>
	public enum CrossHairConfiguration
	{
        /// <summary>
        /// Max configuration
        /// </summary>
	    Max,
        /// <summary>
        /// User Configured
        /// </summary>
        User,
    }
}
