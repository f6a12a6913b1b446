/*
 * Abstract base that leaves both ViewXmlFile, taking preparation arguments, and
 * BatchBuildResource, taking a display generator, a real value and a flag, to subclasses.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	internal abstract class ComponentStreamAspectToken : DatabaseEditorAspectToken
	{
		protected ComponentStreamAspectToken()
		{
		} // Constructor

		public abstract void ViewXmlFile( PrepareEventArgs queryID );

		public abstract void BatchBuildResource( ValueDisplayStringGenerator queryID, RealValueEventArgs activeFont, bool sessionCache );
	} // ComponentStreamAspectToken
} // USBTiles
