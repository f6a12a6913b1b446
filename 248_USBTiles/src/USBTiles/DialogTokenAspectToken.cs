/*
 * Value tile that records the last preparation and value it receives through
 * TextFileTypeAspectToken and passes them on to the base resolver only while output is not
 * exclusive. When Prepare runs, the base preparation happens first and then, if output is still
 * not exclusive, the recorded pair is replayed so it overrides what base.Prepare sent.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Displays a LED or Real value on a realtime tile on the Monitor pane.
	/// </summary>
	internal class DialogTokenAspectToken : SymbolTableAspectToken, TextFileTypeAspectToken
	{
		#region properties

		private PrepareEventArgs filterID;

		private ValueEventArgs activeHandler;

		private bool ReplaceTemplate
		{
			get
			{
				// lockHeader is set by the base Prepare, which marks output Exclusive when the
				// incoming input validity is Exclusive; before any Prepare this is false.
				return ( lockHeader != null ) && ( lockHeader.OutputValid == OutputValidity.Exclusive );
			}
		}
		#endregion

		#region Constuctor
		public DialogTokenAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, AspectDesignerAspectToken pathCache, FormTypeAspectToken uriCache, OptionsTableAspectToken previousHandler = null)
			: base( queryID, activeFont, sessionCache, uriHandle, pathCache, uriCache, previousHandler, null )
		{
		} // Constructor
		#endregion Constuctor

		#region PortInitialized
		void TextFileTypeAspectToken.RebuildDomain( PrepareEventArgs queryID )
		{
			filterID = queryID;

			if ( !ReplaceTemplate )
			{
				base.DetachAssembly( queryID );
			}
		} // RebuildDomain

		void TextFileTypeAspectToken.SaveDisk( ValueEventArgs queryID )
		{
			activeHandler = queryID;

			if ( !ReplaceTemplate )
			{
				FreeEditor( queryID );
			}
		} // SaveDisk
		#endregion PortInitialized

		public override void Prepare( PrepareEventArgs e )
		{
			base.Prepare( e );

			if ( !ReplaceTemplate )
			{
				// Either recorded field may still be null if RebuildDomain or SaveDisk has not
				// been called yet.
				DetachAssembly( filterID );

				FreeEditor( activeHandler );
			}
		} // Prepare
	} // class DialogTokenAspectToken
} // namespace USBTiles
