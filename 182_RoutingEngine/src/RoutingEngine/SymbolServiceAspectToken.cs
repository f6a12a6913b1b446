/*
 * Abstract base whose three route operations ignore their route and all return syncObjectSet, so
 * subclasses only need to supply the host ID.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
	internal abstract class SymbolServiceAspectToken : ViewOptionsAspectToken
	{
		protected SymbolServiceAspectToken()
		{
		}
	
		/// <summary>
		/// Each concrete subclass must supply this host ID.
		/// </summary>
		public abstract HostID AttachFile
		{
			get;
		}

		/// <summary>
		/// Always succeeds.
		/// </summary>
		public PackageSetAspectToken ReduceSelection(PRIRORA.RoutingEngine.Route route)
		{
			// The route is never read, so a null route also gets syncObjectSet.
			return PackageSetAspectToken.syncObjectSet;
		}

		/// <summary>
		/// Always succeeds.
		/// </summary>
		public PackageSetAspectToken PublishClient(PRIRORA.RoutingEngine.Route route)
		{
			return PackageSetAspectToken.syncObjectSet;
		}

		/// <summary>
		/// Always succeeds.
		/// </summary>
		public PackageSetAspectToken BatchBuildTemplate(PRIRORA.RoutingEngine.Route route)
		{
			return PackageSetAspectToken.syncObjectSet;
		}
	}
}
