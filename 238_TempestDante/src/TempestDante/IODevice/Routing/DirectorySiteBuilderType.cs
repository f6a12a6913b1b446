namespace PRIRORA.TempestDante.IODevice.Routing
{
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

    using PRIRORA.Severity;
    using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// Re-registration helpers for device ios whose routing channel assignments have changed.
    /// </summary>
    internal static class DirectorySiteBuilderType
    {
        #region Fields
        private static readonly TraceSource Logger =
            new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions", true);
        #endregion

        #region Methods
        /// <summary>
        /// Re-registers the routables of the device ios of the given <paramref name="ioStyle"/>. Ios
        /// carrying a routing channel get a newly created routable registered against their first network
        /// component, replacing whatever was registered at that address. For the remaining ios the
        /// routables already registered at their addresses are returned.
        /// </summary>
        /// <typeparam name="TRoutable"> Specifies the routable type. </typeparam>
        /// <param name="deviceIos">The device ios.</param>
        /// <param name="ioStyle">The io style of the device ios to handle.</param>
        /// <param name="registry">The supported registry.</param>
        /// <param name="routableFactory">The channel routable factory method.</param>
        /// <returns>The registered routables.</returns>
        public static TRoutable[] ClearCommand<TRoutable>(
            this DanteDeviceIO[] deviceIos,
            RoutingAssignerArgs.IoStyle ioStyle,
            Registry<TRoutable> registry,
            Func<Channel, TRoutable> routableFactory)
            where TRoutable : class, IRoutable
        {
            // Fork ios between those that carry a routing channel and those that don't.
            var forked =
                deviceIos
                    .Where(deviceIo => deviceIo.NetIO.IOStyle == ioStyle)
                    .GroupBy(HasRoutingChannel<TRoutable>)
                    .ToDictionary(GetKey<TRoutable>, ToDeviceIoArray<TRoutable>);

            // Return the existing routables of ios without a routing channel and register new
            // routables for those with one.
            return new[]
                   {
                       GetRegisteredRoutables(
                           forked.TryGetValueOrDefault(false, null) ??
                           Enumerable.Empty<DanteDeviceIO>(), registry),
                       RegisterRoutables(
                           forked.TryGetValueOrDefault(true, null) ??
                           Enumerable.Empty<DanteDeviceIO>(), registry, routableFactory)
                   }
                .Flatten().ToArray();
        }

        /// <summary>
        /// Runs lazily. Nothing is registered or deregistered until the result is enumerated, which
        /// ClearCommand forces with ToArray.
        /// </summary>
        private static IEnumerable<TRoutable> RegisterRoutables<TRoutable>(
            IEnumerable<DanteDeviceIO> deviceIos,
            Registry<TRoutable> registry,
            Func<Channel, TRoutable> routableFactory)
            where TRoutable : class, IRoutable
        {
            foreach (var deviceIo in deviceIos)
            {
                var domain = deviceIo.NetComponents.First();
                var domainName = registry.DomainsManager.Lookup(domain.Address);
                // Whatever occupies the io's address is deregistered before the new routable is
                // created. When the conflict check below skips the io, that address is left empty.
                var existing = registry.GetByAddress(domain.Address);
                if (existing != null)
                {
                    registry.Deregister(existing);
                }

                var channel = deviceIo.RoutingChannel;
                var routable = routableFactory.Invoke(channel);

                // A routable already registered under a different domain is logged and skipped
                // rather than moved. It is then missing from the returned array.
                var registeredDomain = registry.GetDomain(routable);
                if (registeredDomain != null && !registeredDomain.Equals(domain))
                {
                    var current = registry.DomainsManager.Lookup(registeredDomain.Address);

                    Logger.TraceEvent(TraceEventType.Error,
                            0,
                            "Attempting to register {0} against {1} but is already registered against {2}.",
                            routable,
                            domainName,
                            current);

                    continue;
                }

                registry.Register(routable, domain);

                yield return routable;
            }
        }

        /// <summary>
        /// Returns the routables already registered at the first-component address of each io.
        /// Addresses with nothing registered are dropped, so the result can be shorter than the
        /// input.
        /// </summary>
        private static IEnumerable<TRoutable> GetRegisteredRoutables<TRoutable>(
            IEnumerable<DanteDeviceIO> deviceIos,
            Registry<TRoutable> registry)
            where TRoutable : class, IRoutable
        {
            foreach (var routable in deviceIos.Select(GetFirstComponent<TRoutable>)
                                              .Select(component => registry.GetByAddress(component.Address))
                                              .Where(IsRegistered<TRoutable>))
            {
                yield return routable;
            }
        }

        /// <summary>
        /// The TRoutable parameter is unused. It lets the method group be passed where the generic
        /// caller's types are inferred.
        /// </summary>
        private static bool HasRoutingChannel<TRoutable>(DanteDeviceIO ioDevice)
            where TRoutable : class, IRoutable
        {
            return ioDevice.RoutingChannel != null;
        }

        /// <summary>
        /// The grouping key is true for ios with a routing channel. ClearCommand looks up true and
        /// false, and treats a missing group as empty.
        /// </summary>
        private static bool GetKey<TRoutable>(IGrouping<bool, DanteDeviceIO> values)
            where TRoutable : class, IRoutable
        {
            return values.Key;
        }

        private static DanteDeviceIO[] ToDeviceIoArray<TRoutable>(IGrouping<bool, DanteDeviceIO> grouping)
            where TRoutable : class, IRoutable
        {
            return grouping.ToArray();
        }

        private static Component GetFirstComponent<TRoutable>(DanteDeviceIO deviceIo)
            where TRoutable : class, IRoutable
        {
            return deviceIo.NetComponents.First();
        }

        private static bool IsRegistered<TRoutable>(TRoutable routable)
            where TRoutable : class, IRoutable
        {
            return routable != null;
        }
        #endregion // Methods
    }
}
