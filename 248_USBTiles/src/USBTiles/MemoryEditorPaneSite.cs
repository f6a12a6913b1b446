using System.Diagnostics.CodeAnalysis;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Base class for value display controls
	/// </summary>
	[ExcludeFromCodeCoverage]
	abstract class MemoryEditorPaneSite : SelectionInfoPaneSite
	{
		//===========================================================================
		#region Prepare

		/// <summary>
		/// Prepare.
		/// </summary>
		/// <param name="childHandler">PrepareEventArgs</param>
		public abstract void GeneratePlugin(PrepareEventArgs childHandler);
		#endregion
		//===========================================================================
		#region Display

		/// <summary>
		/// Display.
		/// </summary>
		/// <param name="childHandler">Display string generator</param>
		/// <param name="sessionPosition">Value to display</param>
		/// <param name="idInstance">Whether the value is being adjusted</param>
		public abstract void TestDockingPane(ValueDisplayStringGenerator childHandler, RealValueEventArgs sessionPosition, bool idInstance);
		#endregion
	}
}
