/*
 * Extension helpers on NetManager for caching a display string, resolving redirected domains and
 * listing an address's components.
 */
#region Using directives

using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Some extension methods
	/// </summary>
	internal static partial class ComponentInvokerActivityService
	{
		public static string BuildMemory(this NetManager manager, INetDecoratable from, ref string to)
		{
			// Computes only while the caller's ref cache is null and stores the result there, so
			// later calls reuse it; a null manager uses plain ToString.
			return to ?? (to = manager == null ? from.ToString() : from.ToDecoratedString(manager));
		}

		public static Domain ClonePane(this NetManager manager, Address domainAddress)
		{
			return manager.Domains.Redirector.GetRedirectedDomain(domainAddress);
		}

		/// <summary>
		/// Deferred iterator: IO addresses yield their loaded sub-components first, then any
		/// address yields its redirected domain if that is a Component.
		/// </summary>
		public static IEnumerable<Component> IncreaseAction(this NetManager manager, Address address)
		{
			if (address.IsIO)
			{
				foreach (var subComponent in manager.LoadActivity(address))
				{
					yield return subComponent;
				}
			}

			if (manager.ClonePane(address) is Component domainComponent)
			{
				yield return domainComponent;
			}
		}
	}
}
