using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Displays the state of an LED on a 'realtone' tile
	/// </summary>
	public class XmlFileTableAspectToken : AssignerControl
	{
		#region Fields
		private readonly SymbolTreeAspectToken childSyncObject;

		#endregion Fields

		public XmlFileTableAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, SymbolTreeAspectToken pathCache)
			: base( queryID, activeFont, sessionCache, uriHandle)
		{
			this.childSyncObject  = pathCache;
		} // Constructor

		/// <summary>
		/// Not used by this class.
		/// </summary>
		/// <param name="e">LED to show according to reverence</param>
		public override void Prepare( PrepareEventArgs e )
		{
			// do nothing
		} // Prepare

		/// <summary>
		/// Displays an LED
		/// </summary>
		/// <param name="e">LED to show</param>
		public override void Display( ValueEventArgs e )
		{
			// Null values are ignored; every other value type is passed through unchanged.
			if ( e != null )
			{
				this.childSyncObject.OpenBitmap( e );
			}
		} // Display
	} // class XmlFileTableAspectToken
} // namespace USBTiles
