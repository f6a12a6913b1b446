/*
 * Converts routing subjects into domains for the routing services. MEF creates one shared instance
 * and passes it every exported IRegistersSubjectToDomainConverters, and each of these fills the
 * input and output converter registries. The constructor also publishes the instance through the
 * static Instance property. ExitToolbox then converts a RoutingSubject with the converter
 * registered for its regularity and direction, and an AddressedSubject by looking its address up
 * in the DomainsManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Convert subjects to their corresponding domains.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class ProjectLoaderOutlineAttribute : ServerBootstrapComponent
    {
        /// <summary>
        /// The constructor is private and marked as importing, so MEF builds the component, and the
        /// assertion guards the static Instance against a second construction.
        /// </summary>
        [ImportingConstructor]
        private ProjectLoaderOutlineAttribute([ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> converters)
        {
            PriroraAssert.Assert(Instance == null, "Instance == null");
            Instance = this;

            foreach (var converter in converters)
            {
                // Each registrar is handed both registries and may add converters to either.
                converter.RegisterSourceConverters(this.sourceConverters);
                converter.RegisterDestConverters(this.destConverters);
            }
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutingSubjectToDomainConverter");

        private readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();

        private readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();

        /// <summary>
        /// Null until MEF has constructed the component; ManualRoutingService reads it directly, so
        /// it must be composed before those calls.
        /// </summary>
        public static ProjectLoaderOutlineAttribute Instance { get; private set; }

        /// <summary>
        /// Accessor for the DomainsManager to retrieve all available domains.
        /// </summary>
        public DomainsManager SelectDockingPane => CoreComponentsImporter.DomainsManager;

        /// <summary>
        /// Convert a subject to its domain representation (if one exists).
        /// </summary>
        /// <returns>Domain object corresponding to the subject or null if none exists.</returns>
        public Domain ExitToolbox(Subject subject)
        {
            // The subject is tried as a RoutingSubject first and then as an AddressedSubject; a
            // subject that is neither gives null.
            PriroraAssert.Assert(subject != null, "subject != null");
            {
                var routingSubject = subject as RoutingSubject;
                if (routingSubject != null)
                {
                    return ConvertRoutingSubject(routingSubject);
                }
            }

            {
                var addressedSubject = subject as AddressedSubject;
                if (addressedSubject != null)
                {
                    return ConvertAddressedSubject(addressedSubject);
                }
            }

            return null;
        }

        private Domain ConvertRoutingSubject(RoutingSubject routingSubject)
        {
            PriroraAssert.Assert(routingSubject != null, "routingSubject != null");

            // A missing converter, including the IoStyle.Any case, gives null rather than an
            // exception.
            var converter = this.GetConverter(routingSubject.Regularity, routingSubject.IOStyle);
            if (converter == null)
            {
                return null;
            }

            var domain = converter(routingSubject);
            // This is traced even when the converter returned null, so the verbose log also
            // records subjects that got no domain.
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", domain, routingSubject);
            return domain;
        }

        private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle)
        {
            // Input uses the source registry and Output the destination registry. Any returns no
            // converter, and any other value throws ArgumentOutOfRangeException.
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.Any:
                    return null;
                case RoutingAssignerArgs.IoStyle.Input:
                    return this.sourceConverters.GetConverter(regularity);
                case RoutingAssignerArgs.IoStyle.Output:
                    return this.destConverters.GetConverter(regularity);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain ConvertAddressedSubject(AddressedSubject addressedSubject)
        {
            PriroraAssert.Assert(addressedSubject != null, "addressedSubject != null");
            // Whatever GetDomain returns for the address, null included, goes back unchanged.
            return this.SelectDockingPane.GetDomain(addressedSubject.Address);
        }
    }
}
