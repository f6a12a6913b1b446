using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Base for tiles that can receive encoder ticks through SearchTeltanex; the default ignores
	/// them.
	/// </summary>
	public abstract class DialogSettingsAspectToken : AssignerControl, XmlFileEventArgsAspectToken
	{
		protected AspectDesignerAspectToken reasonCount;

		protected RegistrySettingsAspectToken messageToken;

		protected DialogSettingsAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, AspectDesignerAspectToken pathCache, RegistrySettingsAspectToken uriCache )
			: base( queryID, activeFont, sessionCache, uriHandle )
		{
			reasonCount = pathCache;

			// A null second argument leaves messageToken null, so subclasses must check it before
			// use.
			if ( uriCache != null )
			{
				messageToken = uriCache;
			}

			if ( reasonCount == null )
			{
				// do nothing
			}
			else
			{
				// Registers this tile with the designer so ticks can be routed back here; skipped
				// when no designer is given.
				reasonCount.AttachFile = this;
			}
		} // Constructor

		#region Public Functions

		public virtual void SearchTeltanex( int queryID )
		{
			// do nothing
		} // SearchTeltanex

		#endregion
	} // Class DialogSettingsAspectToken
} // Namespace USBTiles
