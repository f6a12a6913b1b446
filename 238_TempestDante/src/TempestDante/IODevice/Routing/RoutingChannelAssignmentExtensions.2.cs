/*
 * Reconciles a registry of routables with the Dante channel drivers of one I/O style.
 * AssignRoutables splits the matching drivers by whether they have a RoutingChannel. For drivers
 * without one, the routable at their first component's address is deregistered. For drivers with
 * one, any old routable at that address is removed, and the routable from lookupRoutable is
 * registered against the component in a single RegisterRange call. The result joins the
 * deregistered routables and the newly registered ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	internal static class RoutingChannelAssignmentExtensions
	{
		private static readonly TraceSource TraceSource = new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions"); 



		public static TRoutable[] AssignRoutables<TRoutable>(this DanteDeviceIO[] channelDrivers,
			RoutingAssignerArgs.IoStyle ioStyle,
			Registry<TRoutable> registryOfRoutables,
			Func<Channel, TRoutable> lookupRoutable) where TRoutable : class, IRoutable
		{
			PriroraAssert.Assert(channelDrivers != null,
				$"{nameof(channelDrivers)} is null");
			PriroraAssert.Assert(ioStyle != RoutingAssignerArgs.IoStyle.None,
				$"{nameof(ioStyle)} equals {nameof(RoutingAssignerArgs.IoStyle)}.{nameof(RoutingAssignerArgs.IoStyle.None)}");
			PriroraAssert.Assert(registryOfRoutables != null,
				$"{nameof(registryOfRoutables)} is null");
			PriroraAssert.Assert(lookupRoutable != null,
				$"{nameof(lookupRoutable)} is null");

			// The key is true for drivers with a routing channel and false for those without. A
			// key is absent when no driver falls on that side, so both lookups fall back to an
			// empty sequence. For example, drivers A (channel set) and B (none) of this style give
			// {true:[A], false:[B]}; drivers of other styles are ignored.
			var routableBundles = channelDrivers
				.Where(d => d.NetIO.IOStyle == ioStyle)
				.GroupBy(drivers => drivers.RoutingChannel != null)
				.ToDictionary(g => g.Key, g => g.ToArray());

			// DeregisterRoutables is lazy, so ToArray forces deregistration to finish before
			// registration starts.
			var networkFlowTraversal = DeregisterRoutables(routableBundles.TryGetValueOrDefault(false) ?? Enumerable.Empty<DanteDeviceIO>(), registryOfRoutables)
				.ToArray();

			var validTypes = RegisterRoutables(routableBundles.TryGetValueOrDefault(true) ?? Enumerable.Empty<DanteDeviceIO>(), registryOfRoutables, lookupRoutable);

			return Enumerables.Flatten(networkFlowTraversal, validTypes).ToArray();
		}

		private static IEnumerable<TRoutable> RegisterRoutables<TRoutable>(IEnumerable<DanteDeviceIO> channelDrivers,
			Registry<TRoutable> registryOfRoutables,
			Func<Channel, TRoutable> lookupRoutable) where TRoutable : class, IRoutable
		{
			PriroraAssert.Assert(channelDrivers != null,
				$"{nameof(channelDrivers)} is null");
			PriroraAssert.Assert(registryOfRoutables != null,
				$"{nameof(registryOfRoutables)} is null");
			PriroraAssert.Assert(lookupRoutable != null,
				$"{nameof(lookupRoutable)} is null");

			var registryAssocs = new Dictionary<TRoutable, Domain>();

			foreach (var driver in channelDrivers)
			{
				// Only the first network component's address identifies the driver in the
				// registry.
				var component = driver.NetComponents.First();
				var domainName = registryOfRoutables.DomainsManager.Lookup(component.Address);

				var oldRoutable = registryOfRoutables.GetByAddress(component.Address);

				// Clearing whatever sits at the address first keeps one routable per component
				// address.
				if(oldRoutable != null)
				{
					registryOfRoutables.Deregister(oldRoutable);
				}

				var newChannel = driver.RoutingChannel;
				var newRoutable = lookupRoutable(newChannel);

				PriroraAssert.Assert(newRoutable != null,
					$"{domainName} is associated with RoutingDevice channel {newChannel} but this has no routable associated");

				var oldDomain = registryOfRoutables.GetDomain(newRoutable);
				// A routable already held by another domain is logged and left out, so it is
				// neither registered nor returned.
				if (oldDomain != null && !oldDomain.Equals(component))
				{
					var oldDomainName = registryOfRoutables.DomainsManager.Lookup(oldDomain.Address);

					TraceSource.TraceEvent(TraceEventType.Error, 0, "Attempting to register {0} against {1} but is already registered against {2}.", newRoutable, domainName, oldDomainName);
				}
				else
				{
					// Dictionary.Add throws if two drivers resolve to the same routable.
					registryAssocs.Add(newRoutable, component);
				}
			}

			registryOfRoutables.RegisterRange(registryAssocs);

			return registryAssocs.Keys;
		}

		/// <summary>
		/// Deregisters each non-null routable found at a driver's first component address and
		/// yields it. Nothing happens until the sequence is enumerated.
		/// </summary>
		private static IEnumerable<TRoutable> DeregisterRoutables<TRoutable>(IEnumerable<DanteDeviceIO> channelDrivers,
			Registry<TRoutable> registryOfRoutables) where TRoutable : class, IRoutable
		{
			PriroraAssert.Assert(channelDrivers != null,
				$"{nameof(channelDrivers)} is null");
			PriroraAssert.Assert(registryOfRoutables != null,
				$"{nameof(registryOfRoutables)} is null");

			var routables = channelDrivers
				.Select(driver => driver.NetComponents.First())
				.Select(component => registryOfRoutables.GetByAddress(component.Address))
				.Where(routable => routable != null);

			foreach (var routable in routables)
			{
				registryOfRoutables.Deregister(routable);
				yield return routable;
			}
		}
	}
}
