namespace PRIRORA.RoutingEngine
{
	using UtilsLib;

	/// <summary>
	///     The base class for feeding and feedee resource requests.
	/// </summary>
	internal abstract class ControlSettingsDirectoryManager
	{
        private readonly Path path;

		/// <summary>
		///     Initializes a new instance of the <see cref="ControlSettingsDirectoryManager"/> class.
		/// </summary>
		/// <param name="path">
		///     The candidate path.
		/// </param>
		protected ControlSettingsDirectoryManager(Path path)
		{
			// Every derived request depends on a path, so it is required from the start.
			PriroraAssert.Assert(path != null, "path is null");

			this.path = path;
		}

		/// <summary>
		///     Gets the candidate path.
		/// </summary>
		protected Path Path
		{
			get
			{
				return path;
			}
		}
	}
}
