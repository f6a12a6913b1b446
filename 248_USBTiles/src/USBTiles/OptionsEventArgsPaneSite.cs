using System.Diagnostics.CodeAnalysis;
using PRIRORA.NetworkTypes;
using System.Drawing;

namespace USBTiles
{
	/// <summary>
	/// Title panel for the create control blank DUG convert
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class OptionsEventArgsPaneSite : NodePaneSite
   {
      #region Constructor

      /// <summary>
      /// Construct instance
      /// </summary>
      /// <param name="childHandler">Control type</param>
      /// <param name="sessionPosition">Position</param>
      /// <param name="idInstance">Unique control id</param>
      /// <param name="userDataAvailable">Container position</param>
      /// <param name="containerInstance">Container control</param>
	   public OptionsEventArgsPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ImageTreePaneSite containerInstance)
         : base(childHandler,sessionPosition, idInstance, userDataAvailable, containerInstance)
	      {
         }
		#endregion

		#region Display

		/// <summary>
		/// Display text as a title.
		/// </summary>
		/// <param name="e">value event argument</param>
		public override void Display(ValueEventArgs e)
		{
			var stringValueEventArgs = e as TextValueEventArgs;
			// Check if event arguments are valid
			if (stringValueEventArgs == null)
			{
				// Non-text values go to the base display unchanged.
				base.Display(e);
				return;
			}

			var matrix = new NetworkListPaneSite();
			// The title is centred across the whole 48 by 32 display.
			matrix.SortContext(stringValueEventArgs.TxtValue, 0, 0, 48, 32, PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, true, StringAlignment.Center, true, false,false);
			base.Display(new MethodLayoutPaneSite(matrix));
		}
		#endregion
	}
}
