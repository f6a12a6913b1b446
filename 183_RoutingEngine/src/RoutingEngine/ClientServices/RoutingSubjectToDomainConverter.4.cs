/*
 * Converts subjects into domains for the routing engine as a single shared composition part, which
 * also stores itself in a static Instance. During construction each imported registrar fills two
 * converter registries, one for source and one for destination, keyed by assigner regularity.
 * ConvertSubjectToDomain dispatches on the subject's runtime type. Routing subjects pick a
 * registry by IO style and run the matching converter, addressed subjects are looked up by address
 * in the domains manager, and any other subject yields null.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib.Composition;

namespace RoutingEngine.ClientServices
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class RoutingSubjectToDomainConverter : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private RoutingSubjectToDomainConverter(
                [Import] DomainsManager domainsManager,
                [ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> subjectToDomainConverters)
        {
            this.domainsManager = domainsManager;

            // Instance is assigned before the registries are filled, and each constructor run
            // overwrites it, so it stays null until the part is created.
            Instance = this;

            // register all converters
            foreach (IRegistersSubjectToDomainConverters registrar in subjectToDomainConverters)
            {
                registrar.RegisterSourceConverters(sourceConverters);
                registrar.RegisterDestConverters(destConverters);
            }
        }

        private static RoutingSubjectToDomainConverter instance;
        public static RoutingSubjectToDomainConverter Instance
        {
            get
            {
                return instance;
            }
            private set
            {
                instance = value;
            }
        }

        private readonly DomainsManager domainsManager;
        public DomainsManager Domains { get { return domainsManager; } }

        /// <summary>
        /// Source converters serve subjects whose signals flow into the assigner, and destination
        /// converters serve those that flow from the assigner to signals.
        /// </summary>
        private readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();
        private readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingSubjectToDomainConverter");

        public Domain ConvertSubjectToDomain(Subject subject)
        {
            var routingSubject = subject as RoutingSubject;
            if (routingSubject != null) return ConvertRoutingSubject(routingSubject);

            var addressedSubject = subject as AddressedSubject;
            if (addressedSubject != null) return ConvertAddressedSubject(addressedSubject);

            return null;
        }

        private Domain ConvertRoutingSubject(RoutingSubject subject)
        {
            ConvertRoutingSubjectToDomain converter = GetConverter(subject.Regularity, subject.IOStyle)  ;
            // IO style None, or no converter registered for the regularity, maps the subject to no
            // domain instead of raising an error.
            if (converter == null) return null;

            Domain domain = converter(subject);
            trace.TraceEvent(TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", domain, subject);
            return domain;
        }

        private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.None:
                    return null;
                case RoutingAssignerArgs.IoStyle.SignalsToAssigner:
                    return sourceConverters.GetConverter(regularity);
                case RoutingAssignerArgs.IoStyle.AssignerToSignals:
                    return destConverters.GetConverter(regularity);
                // An IO style outside the three handled values throws instead of returning null.
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private Domain ConvertAddressedSubject(AddressedSubject subject)
        {
            return Domains.GetDomain(subject.Address);
        }
    }
    
}
