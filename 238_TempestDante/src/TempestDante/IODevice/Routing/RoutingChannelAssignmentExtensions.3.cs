using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using Channel = SolteRen.Routing.Channel;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    static class RoutingChannelAssignmentExtensions
    {
        private static readonly TraceSource Log = new SeverityTraceSource(
            "TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

        /// <summary>
        /// Matches the drivers of the given I/O style to routables.
        ///
        /// Drivers without a routing channel have the routables registered at their
        /// address removed from the registry; drivers with a routing channel are
        /// registered against the routable of that channel.
        /// </summary>
        /// <returns> The removed routables followed by the newly registered ones. </returns>
        public static TRoutable[] AssignRoutables<TRoutable>
            (this DanteDeviceIO[] channelDrivers, RoutingAssignerArgs.IoStyle ioStyle,
             Registry<TRoutable> registryOfRoutables, Func<Channel, TRoutable> lookupRoutable)
            where TRoutable : class, PRIRORA.RoutingEngine.IO.IRoutable
        {
            PriroraAssert.Assert(channelDrivers != null, "channelDrivers is null");
            PriroraAssert.Assert(ioStyle != RoutingAssignerArgs.IoStyle.None, "ioStyle equals IoStyle.None");
            PriroraAssert.Assert(registryOfRoutables != null, "registryOfRoutables is null");
            PriroraAssert.Assert(lookupRoutable != null, "lookupRoutable is null");

            // Group the drivers in the rig into those that have a routing channel assigned
            // and those that do not.
            //
            var distinctDevices = channelDrivers
							.Where(driver => driver.NetIO.IOStyle == ioStyle)
							.GroupBy(driver => driver.RoutingChannel != null)
							.ToDictionary(group => group.Key, group => group.ToArray());

            // The array is materialized here because DeregisterRoutables is an iterator; without
            // ToArray no deregistration would happen until the caller enumerated the result, so it
            // must run before registration starts.
            TRoutable[] deregisteredRoutables
                                = DeregisterRoutables(distinctDevices.TryGetValueOrDefault(
										false, null) ?? Enumerable.Empty<DanteDeviceIO>(), registryOfRoutables).ToArray();

            // Registration runs after every stale address has been removed, so a routable freed
            // above can be claimed by another driver here.
            IEnumerable<TRoutable> registeredRoutables = RegisterRoutables(distinctDevices.TryGetValueOrDefault(true, null) ?? Enumerable.Empty<DanteDeviceIO>(),
				registryOfRoutables, lookupRoutable);

            // Order matters to callers: removed routables come first, then the newly registered
            // ones; a routable can appear in both parts.
            return Enumerables.Flatten(new IEnumerable<TRoutable>[] { deregisteredRoutables, registeredRoutables }).ToArray();
        }


        /// <summary>
			/// Registers each driver's domain against the routable of its routing channel
			/// and returns the routables that were registered.
			/// </summary>
						private static IEnumerable<TRoutable>
					RegisterRoutables<TRoutable>
					(IEnumerable<DanteDeviceIO> channelDrivers, Registry<TRoutable> registryOfRoutables,
						Func<Channel, TRoutable> lookupRoutable)
				where TRoutable : class, PRIRORA.RoutingEngine.IO.IRoutable
        {
            PriroraAssert.Assert(channelDrivers != null, "channelDrivers is null");
            PriroraAssert.Assert(registryOfRoutables != null, "registryOfRoutables is null");
            PriroraAssert.Assert(lookupRoutable != null, "lookupRoutable is null");

            // Keyed by routable, so two drivers mapping to the same routable in one call would
            // make Add throw; the registry check below only guards against registrations made
            // before this call.
            var routablesDestination = new Dictionary<TRoutable, PRIRORA.SolraLor.Domains.Domain>();

            foreach (var driver in channelDrivers) {
							// First throws if a driver has no net components, so every driver here
							// is expected to have at least one.
							var domain = driver
								.NetComponents
								.First();
										PRIRORA.SolraLor.DomainName domainName =
												registryOfRoutables.DomainsManager.Lookup(domain.Address);

                var actualOne = registryOfRoutables.GetByAddress(domain.Address);

							// Any routable already at this driver's address is dropped first, so
							// re-registering the same device replaces its old binding instead of
							// failing the domain check.
							if (actualOne != null) {
                                registryOfRoutables.Deregister(actualOne);
							}

			// The driver is associated with a routing channel.  Use that
			// to figure out which routable client to bind
			// it to.
			//
                        var channel = driver.RoutingChannel;

						// Routable for this (expected) Channel.
												var routableExpected = lookupRoutable.Invoke(channel);

						PriroraAssert.Assert(routableExpected != null,
																$"{domainName} is associated with RoutingDevice channel {channel} but this has no routable associated");

            var registryActual = registryOfRoutables.GetDomain(routableExpected);
            // A routable already bound to a different domain is left as is and only logged; the
            // driver stays unregistered and is not in the returned keys.
            if (registryActual != null && !registryActual.Equals(domain))
            {
											PRIRORA.SolraLor.DomainName registryActualName = registryOfRoutables.DomainsManager.Lookup(registryActual.Address);

											Log.TraceEvent(TraceEventType.Error,
																0,
																"Attempting to register {0} against {1} but is already registered " +
																"against {2}.", new object[] {routableExpected,
																domainName, registryActualName});
            }
            else
            {
                routablesDestination.Add(routableExpected, domain);
            }
        }

            // All bindings are added in one RegisterRange call after the loop, so the registry
            // never holds half of this batch from a per-driver registration.
            parentLockRegister(registryOfRoutables, routablesDestination);

            return routablesDestination.Keys;
        }

        private static void parentLockRegister<TRoutable>(Registry<TRoutable> registryOfRoutables,
            Dictionary<TRoutable, PRIRORA.SolraLor.Domains.Domain> routablesDestination)
            where TRoutable : class, PRIRORA.RoutingEngine.IO.IRoutable
        {
            registryOfRoutables.RegisterRange(routablesDestination);
        }

				/// <summary>
				/// Removes the routables registered at the drivers' addresses from the
				/// registry and returns them.
				/// </summary>
				/// <param name="channelDrivers"> Devices </param>
				/// <param name="registryOfRoutables"> registryOfRoutables </param>
				/// <typeparam name="TRoutable"> Routable </typeparam>
				/// <returns> Routables that were removed </returns>
    private static IEnumerable<TRoutable> DeregisterRoutables<TRoutable>
					(IEnumerable<DanteDeviceIO> channelDrivers, Registry<TRoutable> registryOfRoutables)
      where TRoutable : class, PRIRORA.RoutingEngine.IO.IRoutable
    {
            PriroraAssert.Assert(channelDrivers != null, "channelDrivers is null");
            PriroraAssert.Assert(registryOfRoutables != null, "registryOfRoutables is null");

            // Lazy pipeline: each routable is looked up and deregistered one at a time as the
            // caller enumerates, and drivers with nothing at their address are skipped.
            var routables = channelDrivers
							.Select(driver => driver.NetComponents.First())
							.Select(component => registryOfRoutables.GetByAddress(component.Address))
					.Where(routable => routable != null);

            foreach (var routable in routables) {
                registryOfRoutables.Deregister(routable);
                yield return routable;
            }
						}
    }
}
