/*
 * Extension helpers on NetManager: cached display text for a target, redirected-domain lookup for
 * an address, and lazy enumeration of the components behind an address.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Interfaces;
using PRIRORA.SolraLor.Templates;

namespace PRIRORA.RoutingEngine {
	static partial class ReferenceEventArgsRegistryTree {
		public static string TestStream(this NetManager manager, INetDecoratable target, ref string cache) {
			// Computed only while cache is null, then stored through the ref; the object cast
			// makes the null test a reference comparison.
			return cache ?? (cache = (object)manager == null ? target.ToString() : target.ToDecoratedString(manager, DecoratedStringFlags.IncludeName));
		}

		public static Domain DetachBookmark(this NetManager manager, Address address) {
			return manager.Domains.Redirector.GetRedirectedDomain(address);
		}

		public static IEnumerable<Component> UnregisterEditor(this NetManager manager, Address address) {
			// Nothing here runs until the sequence is enumerated; IO addresses first yield
			// JoinAspect's components, then the redirected domain if it is a Component.
			if (address.IsIO) {
				foreach (var component in JoinAspect(manager, address))
					yield return component;
			}

			var domain = manager.DetachBookmark(address);
			if (domain is Component)
				yield return (Component)domain;
		}

		static Address InsertPane(Domain domain) {
			return domain.Address;
		}
	}
}
