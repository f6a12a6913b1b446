/*
 * Extension helpers on NetManager: a cached display string, a lookup of the redirected domain, and
 * a lazy list of the components that belong to an address.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
	static partial class NetManagerExtensions
	{
		public static string GetDecoratedString(this PRIRORA.SolraLor.NetManager netManager, PRIRORA.SolraLor.INetDecoratable decoratable, ref string cachedString)
		{
			// The string is stored in the caller's ref field, so later calls return the cached
			// value even if netManager changes. The object cast tests the reference itself, and
			// without a NetManager plain ToString is used.
			return cachedString ?? (cachedString = (object)netManager == null ? ((object)decoratable).ToString() : decoratable.ToDecoratedString(netManager, DecoratedStringFlags.IncludePort));
		}

		public static PRIRORA.SolraLor.Domains.Domain GetRedirectedDomain(this PRIRORA.SolraLor.NetManager netManager, PRIRORA.SolraLor.Address address)
		{
			return netManager.Domains.Redirector.GetRedirectedDomain(address);
		}

		/// <summary>
		/// This is an iterator, so nothing runs until enumeration. IO addresses yield the
		/// CheckDatabase results first. Any address then yields its redirected domain, but only if
		/// that domain is a Component.
		/// </summary>
		public static IEnumerable<PRIRORA.SolraLor.Domains.Component> GetComponents(this PRIRORA.SolraLor.NetManager netManager, Address address)
		{
			if (address.IsIO) {
				foreach (PRIRORA.SolraLor.Domains.Component component in CheckDatabase(netManager, address)) {
					yield return component;
				}
			}

			PRIRORA.SolraLor.Domains.Component redirected = (object)netManager.GetRedirectedDomain(address) as PRIRORA.SolraLor.Domains.Component;
			if (redirected != null) {
				yield return redirected;
			}
		}
	}
}
