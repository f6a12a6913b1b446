/*
 * Brings a routable registry in line with the Dante device IO of one IO style. IO without a
 * routing channel has its routable deregistered. IO with a channel gets a routable built from that
 * channel, registered against the IO's first net component. UpdateRoutableRegistrations splits the
 * IO by whether RoutingChannel is set, deregisters first and registers second, and returns both
 * sets in one array. A routable already bound to another domain is traced as an error, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal static class RoutingChannelAssignmentExtensions
    {
        private static readonly TraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

        public static TRoutable[] UpdateRoutableRegistrations<TRoutable>(this DanteDeviceIO[] deviceIO,
                                                                       PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle,
                                                                       Registry<TRoutable> registry,
                                                                       Func<Channel, TRoutable> routableForChannel)
            where TRoutable : class, IRoutable
        {
            // Grouping by a bool gives a dictionary with at most two keys. A key is absent when no
            // IO of this style falls in that group, which is why both lookups below default to
            // null.
            var deviceIOByHasChannel = deviceIO
                .Where(dio => dio.NetIO.IOStyle == ioStyle)
                .GroupBy(dio => dio.RoutingChannel != null)
                .ToDictionary(g => g.Key, g => g.ToArray());

            IEnumerable<DanteDeviceIO> withoutChannel =
                DictionaryHelperFunctions.TryGetValueOrDefault<bool, DanteDeviceIO[]>(deviceIOByHasChannel, false, null);
            // ToArray forces the lazy DeregisterRoutables iterator here, so deregistration
            // finishes before registration starts. Without it, deregistration would only run
            // during the final flatten, after registration.
            TRoutable[] deregistered =
                DeregisterRoutables(withoutChannel ?? Enumerable.Empty<DanteDeviceIO>(), registry).ToArray();

            IEnumerable<DanteDeviceIO> withChannel =
                DictionaryHelperFunctions.TryGetValueOrDefault<bool, DanteDeviceIO[]>(deviceIOByHasChannel, true, null);
            IEnumerable<TRoutable> registered =
                RegisterRoutables(withChannel ?? Enumerable.Empty<DanteDeviceIO>(), registry, routableForChannel);

            // The result lists the deregistered routables first, then the newly registered ones.
            return Enumerables.Flatten<TRoutable>(new IEnumerable<TRoutable>[] { deregistered, registered }).ToArray();
        }

        private static IEnumerable<TRoutable> RegisterRoutables<TRoutable>(IEnumerable<DanteDeviceIO> deviceIO,
                                                                           Registry<TRoutable> registry,
                                                                           Func<Channel, TRoutable> routableForChannel)
            where TRoutable : class, IRoutable
        {
            // Accepted pairs are collected so they reach the registry in one RegisterRange call
            // after the loop. Add throws if routableForChannel returns the same routable for two
            // IO.
            var componentsByRoutable = new Dictionary<TRoutable, Domain>();

            foreach (var dio in deviceIO)
            {
                Component component = dio.NetComponents.First();
                DomainName componentName = registry.DomainsManager.Lookup(component.Address);

                // Any routable already at the component's address is removed first, so the address
                // is free for the new one.
                TRoutable existing = registry.GetByAddress(component.Address);
                if (existing != null)
                    registry.Deregister(existing);

                TRoutable routable = routableForChannel(dio.RoutingChannel);
                Domain registeredDomain = registry.GetDomain(routable);
                // Equals compares the registered domain with the component itself. A routable
                // already bound to a different domain is skipped and logged rather than moved.
                if (registeredDomain != null && !Equals(registeredDomain, component))
                {
                    DomainName registeredName = registry.DomainsManager.Lookup(registeredDomain.Address);
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "Attempting to register {0} against {1} but is already registered against {2}.",
                        routable, componentName, registeredName);
                }
                else
                {
                    componentsByRoutable.Add(routable, component);
                }
            }

            registry.RegisterRange<Domain>(componentsByRoutable);
            return componentsByRoutable.Keys;
        }

        private static IEnumerable<TRoutable> DeregisterRoutables<TRoutable>(IEnumerable<DanteDeviceIO> deviceIO,
                                                                             Registry<TRoutable> registry)
            where TRoutable : class, IRoutable
        {
            // This lazy query takes each IO's first net component, looks up the routable at its
            // address, and drops IO that have none registered.
            var registeredRoutables = deviceIO
                .Select(dio => dio.NetComponents.First())
                .Select(component => registry.GetByAddress(component.Address))
                .Where(routable => routable != null);

            // Each routable is deregistered just before it is yielded, so the registry changes
            // only as far as the caller has enumerated.
            foreach (var routable in registeredRoutables)
            {
                registry.Deregister(routable);
                yield return routable;
            }
        }
    }
}
