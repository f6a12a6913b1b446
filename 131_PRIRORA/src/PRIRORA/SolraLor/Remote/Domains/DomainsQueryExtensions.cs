/*
 * Unwraps the Domain from the query service's serialization container and returns null when the
 * service returns no container.
 */
namespace PRIRORA.SolraLor.Remote.Domains
{
	using PRIRORA.SolraLor.Domains;

	public static class DomainsQueryExtensions
	{
		public static Domain GetDomain(this IQueriesDomains domainsQuery, Address address)
		{
			DomainSerializationContainer domainSerializationContainer =
				domainsQuery.GetDomainByAddress(address);
			if (domainSerializationContainer == null)
			{
				return null;
			}

			return domainSerializationContainer.Domain;
		}
	}
}
