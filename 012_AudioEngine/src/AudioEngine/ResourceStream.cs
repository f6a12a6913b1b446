/*
 * Declares two contour processors that differ only in the arguments they pass to PathCollection:
 * band count 24 or 8, a MemoryCollection value, an id block from 6500 or 6300, and a display name.
 */
namespace AudioEngine
{
	/// <summary>
	/// Processor class defining M-EQ 24 Contour.
	/// </summary>
	public sealed class ResourceStream : PathCollection
	{
		#region Constructor

		public ResourceStream(BuilderOptions urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, 24, MemoryCollection.currentColor,
				  6500, 6503, 6505, 6504, 
				  6507, 6506, 6509, 6508, "M-EQ24s")
		{
			// Applies the default settings once construction is done.
			DisposeSymbol();
		}

		#endregion
	}

	#region Command Master

	/// <summary>
	/// Processor class defining M-EQ 8 Contour.
	/// </summary>
	public sealed class OptionsFactory : PathCollection
	{
		#region Constructor

		public OptionsFactory(BuilderOptions urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, 8, MemoryCollection.lineID,
				  6300, 6303, 6305, 6304, 
				  6307, 6306, 6309, 6308, "M-EQ8s")
		{
			DisposeSymbol();
		}

		#endregion
	}

	#endregion
}
