using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics.CodeAnalysis;

namespace USBTiles
{
	/// <summary>
	/// Network leftpanel for the image designer
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class NetworkProviderPaneSite : AssignerControl
   {
      #region Private Variables

		private readonly IconEditorPaneSite imageEditor;

      #endregion
      //===========================================================================
		#region Constructor

		/// <summary>
		/// Construct instance
		/// </summary>
		/// <param name="childHandler">Control type</param>
		/// <param name="sessionPosition">Position</param>
		/// <param name="idInstance">Unique control id</param>
		/// <param name="userDataAvailable">Container position</param>
		/// <param name="containerInstance">Container control</param>
		public NetworkProviderPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, IconEditorPaneSite containerInstance)
         : base(childHandler,sessionPosition, idInstance, userDataAvailable)
	      {
         imageEditor = containerInstance;
		}

		#endregion
		//===========================================================================
		#region Prepare

		/// <summary>
		/// Prepare
		/// </summary>
		/// <param name="e">Prepare event argument</param>
		public override void Prepare(PrepareEventArgs e)
		{
		}

		#endregion
		//===========================================================================
		#region Display

		/// <summary>
		/// Display
		/// </summary>
		/// <param name="e">Value event argument</param>
		public override void Display(ValueEventArgs e)
		{
			if (e != null)
			{
				// Save Picture to DUG design
				imageEditor.ViewTeltanex(e);
			}
		}

		#endregion
   }
}
