/*
 * Reconciles a registry of routables with the channel drivers of one IO style. Drivers with no
 * routing channel lose any routable registered at their first network component's address. Drivers
 * with a channel have that channel's routable registered against their first component.
 * Deregistrations run eagerly before any registration. The returned array lists the deregistered
 * routables followed by the newly registered ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal static class RoutingChannelAssignmentExtensions
    {
        private static readonly TraceSource _traceSource =
            new SeverityTraceSource($"TempestDante.IODevice.Routing.{nameof(RoutingChannelAssignmentExtensions)}");

        public static TRoutable[] AssignRoutables<TRoutable>(
            this DanteDeviceIO[] channelDrivers,
            RoutingAssignerArgs.IoStyle ioStyle,
            Registry<TRoutable> registryOfRoutables,
            Func<Channel, TRoutable> lookupRoutable)
            where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(channelDrivers != null, $"{nameof(channelDrivers)} is null");
            PriroraAssert.Assert(ioStyle != RoutingAssignerArgs.IoStyle.None,
                $"{nameof(ioStyle)} equals {nameof(RoutingAssignerArgs.IoStyle)}.{nameof(RoutingAssignerArgs.IoStyle.None)}");
            PriroraAssert.Assert(registryOfRoutables != null, $"{nameof(registryOfRoutables)} is null");
            PriroraAssert.Assert(lookupRoutable != null, $"{nameof(lookupRoutable)} is null");

            // Drivers of the requested IO style are grouped under the key true when a routing
            // channel is set and false when it is not. A key is absent when no driver falls into
            // its group, hence the empty fallbacks below.
            var assignmentGroups = channelDrivers.Where(driver => driver.NetIO.IOStyle == ioStyle)
                .GroupBy(driver => driver.RoutingChannel != null)
                .ToDictionary(g => g.Key, g => g.ToArray());

            var driversWithAssignments = assignmentGroups.TryGetValueOrDefault(true) ?? Enumerable.Empty<DanteDeviceIO>();
            // ToArray forces the lazy deregistration iterator to run now, so every deregistration
            // is applied before any registration below.
            var componentsOfDeassignments =
                DeregisterUnassignedRoutables(assignmentGroups.TryGetValueOrDefault(false) ?? Enumerable.Empty<DanteDeviceIO>(),
                    registryOfRoutables).ToArray();

            var componentsOfAssignments =
                RegisterAssignedRoutables(driversWithAssignments, registryOfRoutables, lookupRoutable);

            // Example: two unassigned drivers holding routables A and B, plus one assigned driver
            // whose channel yields C, give the array A, B, C in that order.
            return Enumerables.Flatten(new IEnumerable<TRoutable>[] { componentsOfDeassignments, componentsOfAssignments }).ToArray();
        }

        private static IEnumerable<TRoutable> RegisterAssignedRoutables<TRoutable>(IEnumerable<DanteDeviceIO> driversWithAssignments,
            Registry<TRoutable> registryOfRoutables,
            Func<Channel, TRoutable> lookupRoutable) where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(driversWithAssignments != null, "channelDrivers is null");
            PriroraAssert.Assert(registryOfRoutables != null, $"{nameof(registryOfRoutables)} is null");
            PriroraAssert.Assert(lookupRoutable != null, $"{nameof(lookupRoutable)} is null");

            // The dictionary is keyed by routable, so a second driver in this call that yields the
            // same routable makes Add throw.
            var assignments = new Dictionary<TRoutable, Domain>();
            foreach (DanteDeviceIO driver in driversWithAssignments)
            {
                // Only the first network component of each driver is used, and First throws if a
                // driver has no components.
                Component childComponent = driver.NetComponents.First();
                var device = registryOfRoutables.DomainsManager.Lookup(childComponent.Address);

                // Whatever routable is currently registered at this component's address is removed
                // first, freeing the address for the channel's routable.
                var tempRoutableRef = registryOfRoutables.GetByAddress(childComponent.Address);
                if (tempRoutableRef != null)
                {
                    registryOfRoutables.Deregister(tempRoutableRef);
                }

                Channel channel = driver.RoutingChannel;
                TRoutable driverRoutable = lookupRoutable(channel);
                PriroraAssert.Assert(driverRoutable != null,
                    $"{device} is associated with RoutingDevice channel {channel} but this has no routable associated");

                // If the routable is already registered against a different component, the
                // conflict is only logged. That driver is skipped and the earlier registration
                // stays.
                Domain preexistingComponent = registryOfRoutables.GetDomain(driverRoutable);
                if (preexistingComponent != null && !preexistingComponent.Equals(childComponent))
                {
                    DomainName existingEntityName = registryOfRoutables.DomainsManager.Lookup(preexistingComponent.Address);
                    _traceSource.TraceEvent(TraceEventType.Error, 0,
                        $"Attempting to register {driverRoutable} against {device} but is already registered against {existingEntityName}.");
                }
                else
                {
                    assignments.Add(driverRoutable, childComponent);
                }
            }

            // All collected pairs are registered in one call after the loop, and only they are
            // returned.
            registryOfRoutables.RegisterRange(assignments);
            return assignments.Keys;
        }

        private static IEnumerable<TRoutable> DeregisterUnassignedRoutables<TRoutable>(IEnumerable<DanteDeviceIO> driversWithoutAssignments,
            Registry<TRoutable> registryOfRoutables) where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(driversWithoutAssignments != null, "channelDrivers is null");
            PriroraAssert.Assert(registryOfRoutables != null, $"{nameof(registryOfRoutables)} is null");

            // Routables are looked up by each driver's first component address, and addresses with
            // nothing registered are dropped.
            var components = driversWithoutAssignments.Select(driver => driver.NetComponents.First())
                .Select(component => registryOfRoutables.GetByAddress(component.Address))
                .Where(routable => routable != null);

            // As an iterator, this deregisters only while the caller enumerates, one routable for
            // each item yielded.
            foreach (TRoutable driverRoutable in components)
            {
                registryOfRoutables.Deregister(driverRoutable);
                yield return driverRoutable;
            }
        }
    }
}
