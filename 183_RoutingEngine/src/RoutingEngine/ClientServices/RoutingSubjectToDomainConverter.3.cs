/*
 * Resolves subjects to domains for the routing engine, as a shared composition part that also
 * publishes itself through the static Instance. Construction gathers source and destination
 * converters from every imported registrar into two registries keyed by assigner regularity.
 * ResolveDomain dispatches on the subject's type. Routing subjects go through the registry chosen
 * by their IO style, addressed subjects are looked up by address in the domains manager, and any
 * other subject gives null.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;
    using PRIRORA.Severity;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;

    /// <summary>
    /// The subject-to-domain converter.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class RoutingSubjectToDomainConverter : ServerBootstrapComponent
    {
        /// <summary>
        /// Gets the hub subject to domain converter.
        /// </summary>
        public static RoutingSubjectToDomainConverter Instance { get; private set; }

        /// <summary>
        /// Converters for routing subjects whose IO style is Source, filled by the registrars in
        /// the constructor.
        /// </summary>
        readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();

        /// <summary>
        /// Converters for routing subjects whose IO style is Dest, filled the same way as the
        /// source registry.
        /// </summary>
        readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();

        static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingSubjectToDomainConverter");

        /// <summary>
        /// Initializes the converter with the converters of every registrar.
        /// </summary>
        /// <param name="registrars">The registrars of subject to domain converters.</param>
        [ImportingConstructor]
        RoutingSubjectToDomainConverter([ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> registrars)
        {
            // Instance is assigned only here, so the assertion guards against a second
            // construction replacing the published instance.
            PriroraAssert.Assert(Instance == null, "Instance == null");

            Instance = this;

            // Each registrar receives both registries, so one registrar can supply source and
            // destination converters together.
            foreach (IRegistersSubjectToDomainConverters registrar in registrars)
            {
                registrar.RegisterSourceConverters(sourceConverters);
                registrar.RegisterDestConverters(destConverters);
            }
        }

        /// <summary>
        /// Gets the domains manager.
        /// </summary>
        public DomainsManager DomainsManager
        {
            // Read from CoreComponentsImporter on every access rather than stored in this
            // instance.
            get { return CoreComponentsImporter.DomainsManager; }
        }

        /// <summary>
        /// Resolves a subject into a domain.
        /// </summary>
        /// <param name="subject">A subject.</param>
        /// <returns>A possibly null domain.</returns>
        public Domain ResolveDomain(Subject subject)
        {
            PriroraAssert.Assert(subject != null, "subject != null");

            // The type tests run in order: routing subject first, then addressed subject.
            var routingSubject = subject as RoutingSubject;

            if (routingSubject != null)
            {
                return ResolveRoutingSubject(routingSubject);
            }

            var addressedSubject = subject as AddressedSubject;

            if (addressedSubject != null)
            {
                return ResolveAddressedSubject(addressedSubject);
            }

            // A subject of any other type has no resolution path and maps to no domain.
            return null;
        }

        private Domain ResolveRoutingSubject(RoutingSubject routingSubject)
        {
            PriroraAssert.Assert(routingSubject != null, "routingSubject != null");

            ConvertRoutingSubjectToDomain conv = GetConverter(routingSubject.Regularity, routingSubject.IOStyle);

            if (conv == null)
            {
                return null;
            }

            // The converter's result is returned as is, so a null domain passes through to the
            // caller.
            Domain ret = conv(routingSubject);

            trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Found domain \"{0}\" associated with \"{1}\"", ret, routingSubject);

            return ret;
        }

        private ConvertRoutingSubjectToDomain GetConverter(
            AssignerRegularity regularity,
            RoutingAssignerArgs.IoStyle ioStyle)
        {
            // Unspecified maps to no converter, which makes ResolveRoutingSubject return null; a
            // value outside the three listed cases throws instead.
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.Source:
                    return sourceConverters.GetConverter(regularity);
                case RoutingAssignerArgs.IoStyle.Dest:
                    return destConverters.GetConverter(regularity);
                case RoutingAssignerArgs.IoStyle.Unspecified:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain ResolveAddressedSubject(AddressedSubject addressedSubject)
        {
            PriroraAssert.Assert(addressedSubject != null, "addressedSubject != null");
            // Addressed subjects bypass both converter registries; the domain comes directly from
            // the domains manager by address.
            return DomainsManager.GetDomain(addressedSubject.Address);
        }
    }
}
