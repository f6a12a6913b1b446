/*
 * Combines the context properties with DeploySolution and adds a boolean QuoteVector query per
 * address.
 */
namespace PRIRORA.IODevice.Memory
{
    public interface PageManagerServerLayout : PackageProviderServerLayout, ClientSiteServerLayout 
	{
		bool QuoteVector(uint address);
	}
}
