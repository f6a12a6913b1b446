/*
 * Turns a layer cue value into a page of up to three centred layer names, each 10 units high and
 * 48 wide, and highlights the selected layer. Any other value goes to the base Display.
 */
using System;
using System.Drawing;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	internal class PaneSiteAspectToken : ToolboxHelperAspectToken
	{
		public PaneSiteAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneCollectionAspectToken pathCache )
			: base( queryID, activeFont, sessionCache, uriHandle, pathCache)
		{
		} // Constructor

		
		public override void Display( ValueEventArgs e )
		{
			LayerCueEventArgs layerCue = e as LayerCueEventArgs;
			if ( layerCue == null )
			{
				base.Display( e );
			}
			else
			{
				base.Display( ViewMenu( layerCue ) );
			}
		} // Display
		private static PageServiceAspectToken ViewMenu(LayerCueEventArgs queryID)
		{
			DiskSettingsAspectToken dialog = new DiskSettingsAspectToken();
			int lineCount;
			// The start offset centres the block: one name sits at 10, two at 5 and 15, and three
			// or more at 0, 10 and 20. No names gives an empty page.
			switch ( queryID.LayerNames.Count )
			{
				case 0:
					return new PageServiceAspectToken( dialog );
				case 1:
					lineCount = 10;
					break;
				case 2:
					lineCount = 5;
					break;
				default:
					lineCount = 0;
					break;
			}
			int lineNumbers = Math.Min( 3, queryID.LayerNames.Count );

			for ( int i = 0; i < lineNumbers; i++ )
			{
				// A SelectedLayer index beyond the first three names highlights none of them.
				dialog.CloneMenu(queryID.LayerNames[i], 0, lineCount, 48, 10, i == queryID.SelectedLayer ? DialogInfoAspectToken.CommandAspectToken.uriHandle : DialogInfoAspectToken.CommandAspectToken.sessionCache, true, StringAlignment.Center, true );
				lineCount+=10;
			}

			return new PageServiceAspectToken( dialog );
		}

	} // class PaneSiteAspectToken
} // namespace USBTiles
