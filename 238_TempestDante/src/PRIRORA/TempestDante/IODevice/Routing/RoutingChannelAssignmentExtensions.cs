using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Extension helpers that keep a registry's routables in step with which device io currently
    /// has a routing channel.
    /// </summary>
    internal static class RoutingChannelAssignmentExtensions
    {
        private static readonly TraceSource trace = new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

        /// <summary>
        /// Deregister the routables of io without a routing channel and register routables for io with one.
        /// </summary>
        /// <typeparam name="TRoutable">The type of endpoint to create.</typeparam>
        public static TRoutable[] ExtractControl<TRoutable>(
            this DanteDeviceIO[] deviceIO,
            IoStyle ioStyle,
            Registry<TRoutable> registry,
            Func<Channel, TRoutable> createRoutable
        )
            where TRoutable : class, IRoutable
        {
            // Partition the io of the style by whether it has a routing channel.
            var partitioned = deviceIO
                .Where(io => io.NetIO.IOStyle == ioStyle)
                .GroupBy(static io => io.RoutingChannel != null)
                .ToDictionary(static group => group.Key, static group => group.ToArray());

            // Deregister the routables of io without a routing channel.
            var partition = partitioned.TryGetValueOrDefault(false, []);
            // Deregistration is materialised here so it runs before registration, freeing
            // addresses the new routables may take.
            var deregistered = DeregisterRoutables(partition, registry).ToArray();

            // Register routables for io with a routing channel.
            partition = partitioned.TryGetValueOrDefault(true, []);
            var registered = RegisterRoutables(partition, registry, createRoutable);

            // Deregistered routables come first, then registered ones, so callers see both
            // removals and additions in one array.
            return Enumerables.Flatten(deregistered, registered).ToArray();
        }

        private static IEnumerable<TRoutable> RegisterRoutables<TRoutable>(
            IEnumerable<DanteDeviceIO> deviceIO,
            Registry<TRoutable> registry,
            Func<Channel, TRoutable> createRoutable)
            where TRoutable : class, IRoutable
        {
            // Keyed by routable, so two io yielding an equal routable make Add throw instead of
            // registering it twice.
            var domains = new Dictionary<TRoutable, Domain>();

            foreach (var io in deviceIO)
            {
                // Only the first net component of each io is used as its address and domain, so an
                // io with no components throws here.
                var component = io.NetComponents.First();

                // Deregister whatever is registered at the component's address.
                var domainName = registry.DomainsManager.Lookup(component.Address);
                var existing = registry.GetByAddress(component.Address);
                // Anything already at the address is removed even if the new routable is later
                // skipped, so the address can end up empty.
                if (existing is not null)
                {
                    registry.Deregister(existing);
                }

                // Create the routable and check where it is registered.
                var routable = createRoutable(io.RoutingChannel);
                var domain = registry.GetDomain(routable);
                // A routable already bound to a different component is logged and skipped rather
                // than moved, keeping one domain per routable.
                if (domain is not null && !domain.Equals(component))
                {
                    // Already registered.
                    var registeredDomainName = registry.DomainsManager.Lookup(domain.Address);
                    trace.TraceEvent(TraceEventType.Error, default,
                        "Attempting to register {0} against {1} but is already registered against {2}.",
                        routable, domainName, registeredDomainName);
                    continue;
                }

                // Register the routable against the component.
                domains.Add(routable, component);
            }

            // All accepted routables are registered in one call after the loop, so a skipped io
            // never leaves a partial registration.
            registry.RegisterRange(domains);
            return domains.Keys;
        }

        private static IEnumerable<TRoutable> DeregisterRoutables<TRoutable>(
            IEnumerable<DanteDeviceIO> deviceIO,
            Registry<TRoutable> registry
        ) where TRoutable : class, IRoutable
        {
            // Lazy; nothing is deregistered until the caller enumerates, and io with nothing
            // registered at its address is passed over silently.
            foreach (var component in deviceIO.Select(static io => io.NetComponents.First()))
            {
                var routable = registry.GetByAddress(component.Address);
                if (routable is null)
                    continue;

                registry.Deregister(routable);
                yield return routable;
            }
        }
    }
}
