using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics.CodeAnalysis;

namespace USBTiles
{
	/// <summary>
	/// Store designer right panel
	/// </summary>
	[ExcludeFromCodeCoverage]
   public class StoreDesignerPaneSite : AssignerControl
   {
      #region Enums

		/// <summary>
		/// Store designer panel index
		/// </summary>
		public enum DockingPaneLayoutPaneSite
		{
			/// <summary>
			/// Preview index
			/// </summary>
			childHandler = 0,
			/// <summary>
			/// Page number/count index
			/// </summary>
			sessionPosition = 1,
			/// <summary>
			/// Search index
			/// </summary>
			idInstance = 2,
		} ;

		#endregion

		#region Private Variables

		private readonly IconEditorPaneSite imageEditor;
		private readonly DockingPaneLayoutPaneSite panelIndex;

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
		/// <param name="nameHandle">Panel index</param>
		public StoreDesignerPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, IconEditorPaneSite containerInstance, DockingPaneLayoutPaneSite nameHandle)
         : base(childHandler,sessionPosition, idInstance, userDataAvailable)
      {
         imageEditor = containerInstance;
			panelIndex = nameHandle;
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
				// The panel index tells the editor which pane of its right panel this value fills.
				imageEditor.SaveProject(panelIndex, e);
			}
		}

		#endregion
	}
}
