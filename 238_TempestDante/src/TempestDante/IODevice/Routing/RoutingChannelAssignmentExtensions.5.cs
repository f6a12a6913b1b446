/*
 * Brings a routable registry in line with the Dante IOs of one IO style. For IOs without a routing
 * channel, the routable at the component address is deregistered. Each IO that has a channel gets
 * a fresh routable from the supplied factory, registered against its first network component. The
 * result lists the deregistered routables first, then the newly registered ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	internal static class RoutingChannelAssignmentExtensions
	{
		private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

		public static TRoutable[] UpdateRoutables<TRoutable>(this DanteDeviceIO[] ios, IoStyle ioStyle, Registry<TRoutable> registry, Func<Channel, TRoutable> createRoutable) where TRoutable : class, IRoutable
		{
			// IOs are split by whether a channel is assigned, and a group with no members has no
			// key, hence the empty fallbacks below. For example, three IOs of this style with one
			// channel give false: 2 IOs and true: 1 IO.
			var iosByAssignment = ios.Where(io => io.NetIO.IOStyle == ioStyle)
				.GroupBy(io => io.RoutingChannel != null)
				.ToDictionary(group => group.Key, group => group.ToArray());

			var deregistered = default(TRoutable[]);
			var registered = default(IEnumerable<TRoutable>);
			var selected = iosByAssignment.TryGetValueOrDefault(false, null)
				?? Enumerable.Empty<DanteDeviceIO>();
			// ToArray runs the lazy iterator now; without it, nothing would be deregistered until
			// the result was enumerated, after registration.
			deregistered = DeregisterUnassigned(selected, registry)
				.ToArray();

			selected = iosByAssignment.TryGetValueOrDefault(true, null)
				?? Enumerable.Empty<DanteDeviceIO>();
			registered = RegisterAssigned(selected, registry, createRoutable);

			return Enumerables.Flatten(deregistered, registered)
				.ToArray();
		}

		private static IEnumerable<TRoutable> RegisterAssigned<TRoutable>(
			IEnumerable<DanteDeviceIO> ios,
			Registry<TRoutable> registry,
			Func<Channel, TRoutable> createRoutable) where TRoutable : class, IRoutable
		{
			var assigned = new Dictionary<TRoutable, Domain>();
			foreach (var io in ios)
			{
				// Only the first network component serves as the IO's address and domain, and an
				// IO with no components makes First throw.
				var component = io.NetComponents.First();
				var domainName = registry.DomainsManager.Lookup(component.Address);

				// Any routable already at this address is removed, so the fresh routable replaces
				// it.
				var existing = registry.GetByAddress(component.Address);
				if (existing != null)
					registry.Deregister(existing);

				Channel channel = io.RoutingChannel;
				var routable = createRoutable(channel);
				var registeredDomain = registry.GetDomain(routable);
				// A routable already held under a different component is logged and skipped, so it
				// is neither registered nor returned.
				if (registeredDomain != null && !registeredDomain.Equals(component))
				{
					var registeredDomainName = registry.DomainsManager.Lookup(registeredDomain.Address);
					trace.TraceEvent(TraceEventType.Error, 0, "Attempting to register {0} against {1} but is already registered against {2}.", routable, domainName, registeredDomainName);
				}
				else
					assigned.Add(routable, component);
			}

			// Registration happens in one batch after the loop, and a duplicate routable from
			// createRoutable would already have made Add throw.
			registry.RegisterRange(assigned);
			return assigned.Keys;
		}

		private static IEnumerable<TRoutable> DeregisterUnassigned<TRoutable>(IEnumerable<DanteDeviceIO> ios, Registry<TRoutable> registry) where TRoutable : class, IRoutable
		{
			// This query is lazy, so each routable is deregistered only as the caller enumerates
			// the result.
			var routables = ios.Select(io => io.NetComponents.First())
				.Select(component => registry.GetByAddress(component.Address))
				.Where(routable => routable != null);
			foreach (var routable in routables)
			{
				registry.Deregister(routable);
				yield return routable;
			}
		}
	}
}
