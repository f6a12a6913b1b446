using PRIRORA.RoutingEngine;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Represents the command to activate an GPIO line.
	/// </summary>
	public sealed class OptionsQueue : MenuStreamPaneSite<TreeNodeConverter, BuilderScope>
	{
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		public OptionsQueue()
		{
		}
	}
}
