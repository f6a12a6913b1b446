/*
 * Abstract base for per-client destination checks. It keeps the context and the client host ID and
 * turns an address into a target by following the domain redirector and aliasing. It then asks the
 * subclass's ExitFile for a result on that target.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	abstract class VectorLayoutServerLayout : StubInfoServerLayout
	{
		protected VectorLayoutServerLayout(TemplateListServerLayout context, HostID clientId)
		{
			this.context = context;
			ClientId = clientId;
		}


		protected TemplateListServerLayout SearchMenu
		{
			get
			{
				return context;
			}
		}


		protected DomainsManager PublishControl
		{
			get
			{
				return SearchMenu.UncheckMethod.Domains;
			}
		}


		public HostID ClientId
		{
			get
			{
				return clientId;
			}
			private set
			{
				clientId = value;
			}
		}


		protected abstract PRIRORA.RoutingEngine.Result ExitFile(Address address);


		/// <summary>
		/// The result is computed on the resolved target rather than the given address, including
		/// FullyMasked when nothing resolves.
		/// </summary>
		MemoryInvokerServerLayout CreateEntry(Address address)
		{
			Domain redirectedDomain = PublishControl.Redirector.GetRedirectedDomain(address);
			Address target = ResolveTarget(redirectedDomain);
			return new MemoryInvokerServerLayout
			{
				Address = target,
				Result = ExitFile(target)
			};
		}


		Address ResolveTarget(Domain domain)
		{
			if (domain == null)
			{
				return Address.FullyMasked;
			}
			Address aliasing = domain.Aliasing;
			if (aliasing == Domain.NoAlias)
			{
				return domain.Address;
			}
			// A component alias is used as it is; any other alias resolves to the address of its
			// first subdomain found with default IoStyle and Signals.
			if (aliasing.IsComponent)
			{
				return aliasing;
			}
			Domain subDomain = PublishControl.GetSubDomains(aliasing, default(IoStyle), default(Signals)).FirstOrDefault<Domain>();
			if (subDomain == null)
			{
				return Address.FullyMasked;
			}
			return subDomain.Address;
		}


		/// <summary>
		/// After disposal SearchMenu returns null, so PublishControl would throw.
		/// </summary>
		protected override void ConnectProject(bool disposing)
		{
			try
			{
				if (disposing)
				{
					context = null;
				}
			}
			finally
			{
				base.ConnectProject(disposing);
			}
		}


		TemplateListServerLayout context;


		HostID clientId;
	}
}
