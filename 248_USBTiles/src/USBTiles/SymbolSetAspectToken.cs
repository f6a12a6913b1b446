using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	public class SymbolSetAspectToken : DialogSettingsAspectToken
	{
		private readonly ProcessResolverAspectToken messageInstance;

		/// <summary>
		/// The owning base receives the designer and the form in swapped order, matching its
		/// parameters.
		/// </summary>
		public SymbolSetAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, FormTypeAspectToken pathCache, AspectDesignerAspectToken uriCache = null, ProcessResolverAspectToken.FunctionLoaderAspectToken previousHandler = ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID )
			: base( queryID, activeFont, sessionCache, uriHandle, uriCache, pathCache )
		{
			messageInstance = new ProcessResolverAspectToken( pathCache, previousHandler );
		} // Constructor

		/// <summary>
		/// Passed on down to the signal so it knows how to format the incoming LEDs
		/// </summary>
		/// <param name="e">Type of Control</param>
		public override void Prepare( PrepareEventArgs e )
		{
			// Prepare and Display only forward to the resolver; nothing is stored in this tile.
			messageInstance.ConnectOutline( e );
		} // Prepare

		/// <summary>
		/// Displays an LED
		/// </summary>
		/// <param name="e">LED to display</param>
		public override void Display( ValueEventArgs e )
		{
			messageInstance.SearchTreeNode( e );
		} // Display
	} // class SymbolSetAspectToken
} // namespace USBTiles
