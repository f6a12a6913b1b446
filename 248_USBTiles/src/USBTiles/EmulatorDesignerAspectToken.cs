using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Displays a LED or Real value on a real time tile on the Monitor pane.
	/// </summary>
	public class EmulatorDesignerAspectToken : AssignerControl
	{
		public enum PageInfoAspectToken
		{
			queryID,
			activeFont,
			sessionCache
		}

		#region Fields
		private readonly SymbolTreeAspectToken childSyncObject;

		private readonly PageInfoAspectToken lastNames;

		#endregion Fields

		/// <summary>
		/// uriCache tags each value with its kind so the tile can tell the values apart.
		/// </summary>
		public EmulatorDesignerAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, SymbolTreeAspectToken pathCache, PageInfoAspectToken uriCache)
			: base( queryID, activeFont, sessionCache, uriHandle )
		{
			this.childSyncObject  = pathCache;
			this.lastNames = uriCache;
		} // Constructor

		/// <summary>
		/// Not used at this stage.
		/// </summary>
		/// <param name="e">How to calibrate LED</param>
		public override void Prepare( PrepareEventArgs e )
		{
			// Do nothing
		} // Prepare

		/// <summary>
		/// Passes the value on to the tile together with the kind of value shown.
		/// </summary>
		/// <param name="e">Value to display</param>
		public override void Display( ValueEventArgs e )
		{
			// Null values are ignored.
			if ( e != null )
			{
				this.childSyncObject.LoadSelection( this.lastNames, e );
			}
		} // Display
	} // class EmulatorDesignerAspectToken
} // namespace USBTiles
