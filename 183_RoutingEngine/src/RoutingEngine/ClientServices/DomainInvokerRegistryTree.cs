/*
 * Wraps an array of domains and an IoStyle. An instance is built either by matching candidate
 * domains against a source's domain manager and redirecting them, or as an empty instance with a
 * given style. It exposes the domains' addresses, either raw or with aliases substituted, and
 * whether any domains are present.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	public class DomainInvokerRegistryTree : OutlineContextStubLoader
	{
		private Address[] resolvedAddresses;
		private readonly IoStyle ioStyle;
		private Domain[] domains;

		public IEnumerable<Address> CopyPluginAndTestStream
		{
			get
			{
				if(Domains == null)
				{
					return Enumerable.Empty<Address>();
				}
				// Not cached: the projection runs again on each enumeration, so it follows the
				// current Domains.
				return Domains.Select(GetAddress);
			}
		}

		internal IEnumerable<Address> CloseViewAndTestStream
		{
			get
			{
				if(resolvedAddresses == null)
				{
					// Computed on first access and then cached, so a later change to Domains, such
					// as disposal setting it to null, does not alter the returned addresses.
					resolvedAddresses = ((Domains == null) ? Enumerable.Empty<Address>() : Domains.Select(GetAliasOrAddress)).ToArray();
				}
				return resolvedAddresses;
			}
		}

		public IoStyle DisconnectGroupAndTestStream
		{
			get
			{
				return ioStyle;
			}
		}

		public Boolean DeleteAspectAndTestStream
		{
			get
			{
				return Domains != null && Domains.Length > 0;
			}
		}

		private DomainInvokerRegistryTree(Domain[] domains, IoStyle style)
		{
			Domains = domains;
			ioStyle = style;
		}

		/// <summary>
		/// Returns null when no candidate matches or when the redirected domains give the default
		/// IoStyle. The instance keeps the redirected domains, not the original matches.
		/// </summary>
		public static DomainInvokerRegistryTree CloneToolbarAndTestStream(IEnumerable<Domain> candidates, TeltanexFactoryRegistryTree source)
		{
			var domainsManager = source.NavigateSolution.Domains;
			var matching = EmulatorAttributeRegistryTree.TestStream(candidates, domainsManager).ToArray();
			if(matching.Length == 0)
			{
				return null;
			}
			var redirector = domainsManager.Redirector;
			Domain[] redirected = ProcessEventArgsStubLoader.TestStream(matching.Select(domain => redirector.GetRedirectedDomain(domain.Address))).ToArray();
			var style = MenuItemInfoRegistryTree.InsertPane(redirected);
			if(style == default(IoStyle))
			{
				return null;
			}
			return new DomainInvokerRegistryTree(redirected, style);
		}

		public static DomainInvokerRegistryTree UpdateFileAndTestStream(IoStyle style)
		{
			return new DomainInvokerRegistryTree(new Domain[0], style);
		}

		public Domain[] Domains
		{
			get
			{
				return domains;
			}
			private set
			{
				domains = value;
			}
		}

		protected override void Dispose(Boolean disposing)
		{
			try
			{
				if(disposing)
				{
					Domains = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private static Address GetAddress(Domain domain)
		{
			return domain.Address;
		}

		private static Address GetAliasOrAddress(Domain domain)
		{
			var aliasing = domain.Aliasing;
			// Any alias other than Domain.NoAlias takes the place of the domain's own address.
			if(aliasing != Domain.NoAlias)
			{
				return aliasing;
			}
			return domain.Address;
		}
	}
}
