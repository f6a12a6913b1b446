/*
 * Declares the abstract operation that turns a subject collection into a
 * GroupResolverRegistryTree.
 */
using PRIRORA.Routing.Remote;
using PRIRORA.UtilsLib;


namespace RoutingEngine.ClientServices
{
	public abstract class ConnectionSiteRegistryTree : OutlineContextStubLoader
	{
        public abstract GroupResolverRegistryTree FormatDomainAndTestStream(SubjectCollection subjects);
	}
}
