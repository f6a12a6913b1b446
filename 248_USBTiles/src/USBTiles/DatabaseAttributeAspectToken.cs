using System.Drawing;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace USBTiles
{
	/// <summary>
	/// Implements the status bar for some aspects of the programming environment.
	/// </summary>
	public class DatabaseAttributeAspectToken : ToolboxHelperAspectToken
	{
		public DatabaseAttributeAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneCollectionAspectToken pathCache)
			: base( queryID, activeFont, sessionCache, uriHandle, pathCache)
		{
		} // Constructor

		/// <summary>
		/// Overridden to display Text based Status bar.
		/// </summary>
		/// <param name="e">Text to display</param>
		public override void Display( ValueEventArgs e )
		{
			TextValueEventArgs valueEventArgs = e as TextValueEventArgs;
			if ( valueEventArgs == null )
			{
				// Values that are not text go to the base display unchanged.
				base.Display( e );
				return;
			}

			DiskSettingsAspectToken dialog = new DiskSettingsAspectToken();
			// Fills the whole 48 by 32 display with the centred text.
			dialog.CloneMenu( valueEventArgs.TxtValue, 0, 0, 48, 32, DialogInfoAspectToken.CommandAspectToken.sessionCache, true, StringAlignment.Center, true );
			base.Display( new PageServiceAspectToken( dialog ) );
		} // Display
	} // class DatabaseAttributeAspectToken
} // namespace USBTiles
