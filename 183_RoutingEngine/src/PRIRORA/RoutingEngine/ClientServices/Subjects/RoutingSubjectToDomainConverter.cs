/*
 * Converts a subject into a domain, choosing the path by the subject's runtime type. It is
 * exported as one shared part. Its constructor receives the DomainsManager and every imported
 * registrar, and each registrar fills two registries, one for sources and one for destinations,
 * both keyed by AssignerRegularity. The constructed object also publishes itself through the
 * static Instance property. Routing subjects are resolved by a registered converter picked by IO
 * style and regularity. Addressed subjects are resolved by parsing their address and asking the
 * DomainsManager. Any other subject yields null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
    [Export(typeof(IServerBootstrapComponent))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingSubjectToDomainConverter : IServerBootstrapComponent
    {
        /// <summary>
        /// Stays null until the container constructs the part, and a later construction replaces
        /// it.
        /// </summary>
        private static RoutingSubjectToDomainConverter instance;

        private readonly DomainsManager domainsManager;

        /// <summary>
        /// Separate registries let one regularity map to different converters for the source and
        /// destination directions.
        /// </summary>
        private readonly ConverterRegistry<AssignerRegularity> sourceConverters =
            new ConverterRegistry<AssignerRegularity>();

        private readonly ConverterRegistry<AssignerRegularity> destConverters =
            new ConverterRegistry<AssignerRegularity>();

        [ImportingConstructor]
        private RoutingSubjectToDomainConverter([Import] DomainsManager domainsManager,
                                         [ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> registrars)
        {
            this.domainsManager = domainsManager;
            // Instance is published before the registrars run, so it is already set while they
            // register.
            Instance = this;

            // Let components to register their converters
            foreach (IRegistersSubjectToDomainConverters registrar in registrars)
            {
                registrar.RegisterSourceConverters(sourceConverters);
                registrar.RegisterDestConverters(destConverters);
            }
        }
        /// <summary>
        /// Receives a verbose trace for each routing subject that a registered converter handles.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingSubjectToDomainConverter");

        public static RoutingSubjectToDomainConverter Instance
        {
            get { return instance; }
            private set { instance = value; }
        }

        public DomainsManager DomainsManager
        {
            get { return domainsManager; }
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        public Domain ConvertSubjectToDomain(Subject subject)
        {
            RoutingSubject io;
            AddressedSubject o;
            // RoutingSubject is tested first, so an object of that type never takes the address
            // path.
            io = subject as RoutingSubject;
            if (io != null)
            {
                return ConvertRoutingSubject(io);
            }

            // This is shortcut
            o = subject as AddressedSubject;
            if (o != null)
            {
                return ConvertAddressedSubject(o);
            }

            return null;
        }

        private Domain ConvertRoutingSubject(RoutingSubject subject)
        {
            ConvertRoutingSubjectToDomain converter = GetConverter(subject.Regularity,
                                                                   subject.IOStyle);

            // With no converter, null is returned without tracing, and the mapper then drops the
            // subject.
            if (converter == null)
            {
                return null;
            }

            Domain converted = converter(subject);
            // Traces whatever the converter returned, including null.
            trace.TraceEvent(TraceEventType.Verbose, 0,
                                      "Found domain \"{0}\" associated with \"{1}\"", converted, subject);
            return converted;
        }

        private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity,
                                                                         IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case IoStyle.None:
                    // A subject with no IO direction cannot be routed, so no converter is chosen.
                    return null;
                case IoStyle.Source:
                    return sourceConverters.GetConverter(regularity);
                case IoStyle.Destination:
                    return destConverters.GetConverter(regularity);
                default:
                    // Any IoStyle value other than the three handled cases throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain ConvertAddressedSubject(AddressedSubject subject)
        {
            // Goes through the DomainsManager property, which returns the same injected manager
            // field.
            return DomainsManager.GetDomain(Address.Parse(subject.AddressString));
        }
    }
}
