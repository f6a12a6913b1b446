namespace MetersDisplay
{
using PRIRORA.AssignerGroups;

	/// <summary>
	/// Component Builder Manager
	/// </summary>
	public static class BuilderManager
	{
		/// <summary>
		/// Attach component to assigner by building our groups.
		/// </summary>
		public static void AttachComponent()
		{
			// Creating the builder does nothing else; all groups are registered by BuildGroups.
			var builder = new AssignerBuilderManager();
			builder.BuildGroups();
		}
	}
}
