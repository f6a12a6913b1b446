using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Layer panel for the move screen
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal class EmulatorListPaneSite : NodePaneSite
    {
      #region Constructor

		/// <summary>
		/// Standard constructor
		/// </summary>
		/// <param name="childHandler">Adjusted to set the Control Type</param>
		/// <param name="sessionPosition">Base control position of the DUG</param>
		/// <param name="idInstance">Base unique id of the DUG</param>
		/// <param name="userDataAvailable">Container control position of the DUG</param>
		/// <param name="containerInstance">Container DUG for the new object</param>
		public EmulatorListPaneSite(string childHandler, PRIRORA.NetworkTypes.AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ImageTreePaneSite containerInstance)
         : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance)
      {
      }

      #endregion

		#region Methods

		#region Public
		public override void Display(ValueEventArgs e)
		{
			var convertEventArgs = e as LayerCueEventArgs;
         if (null == convertEventArgs)
         {
            base.Display(e);
         }
         else
         {
				base.Display(ResolvePage(convertEventArgs));
         }
      }
      #endregion
      #region Private

		/// <summary>
      /// Create layer rows to be displayed
      /// </summary>
      /// <param name="layers">The layers on which to base the display</param>
      /// <returns>Populated MethodLayoutPaneSite</returns>
		private static MethodLayoutPaneSite ResolvePage(LayerCueEventArgs layers)
		{

         var matrix = new NetworkListPaneSite();
			int height;
			switch (layers.LayerNames.Count)
			{
				case 0:
					return new MethodLayoutPaneSite(matrix);
				case 1:
					// The starting offset centres the rows vertically: one row starts at 10 and
					// two at 5, each 10 high.
					height = 10;
					break;
				case 2:
					height = 5;
					break;
				default:
					height = 0;
					break;
         }

			// Only the first three layers are shown, so a selected layer past index 2 is not
			// highlighted.
			int rowCount = Math.Min(3, layers.LayerNames.Count); // that's all we'll show
         
         // Create rows
			for (int iLoop = 0; iLoop < rowCount; iLoop++)
         {
				// assign text with style
				matrix.SortContext(layers.LayerNames[iLoop], 0, height, 48, 10, iLoop == layers.SelectedLayer ? PageDesignerPaneSite.MemoryConverterPaneSite.containerInstance : PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, true, System.Drawing.StringAlignment.Center,true,false,false);
				height += 10;
			}
			return new MethodLayoutPaneSite(matrix);
		}
      
      #endregion
		#endregion
   }
}
