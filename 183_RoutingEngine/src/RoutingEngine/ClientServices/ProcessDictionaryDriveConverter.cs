/*
 * Shared composition part that turns a Subject into a Domain. Its constructor stores itself in the
 * static Instance. It then lets every imported registrar fill two registries keyed by
 * AssignerRegularity, one for source and one for destination converters. A RoutingSubject is
 * converted by the delegate chosen from its IO style and regularity. An AddressedSubject is looked
 * up by address through the domains manager. Any other subject yields null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace RoutingEngine.ClientServices
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ProcessDictionaryDriveConverter : ServerBootstrapComponent
    {
        /// <summary>
        /// Used only to log each domain found for a routing subject, at verbose level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingSubjectToDomainConverter");
        private static ProcessDictionaryDriveConverter instance;
        /// <summary>
        /// Stays null until the part is constructed. After that it refers to the one constructed
        /// instance.
        /// </summary>
        public static ProcessDictionaryDriveConverter Instance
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

        /// <summary>
        /// The assert expects this constructor to run at most once. Each registrar fills both
        /// registries in turn. If two registrars register the same regularity for the same
        /// direction, ConverterRegistry.Add throws and construction fails.
        /// </summary>
        [ImportingConstructor]
        private ProcessDictionaryDriveConverter([ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> source)
        {
            PriroraAssert.Assert(Instance == null, "Instance == null");
            Instance = this;

            foreach (IRegistersSubjectToDomainConverters converterRegistrarProvider in source)
            {
                converterRegistrarProvider.RegisterSourceConverters(sourceConverters);
                converterRegistrarProvider.RegisterDestConverters(destConverters);
            }
        }

        /// <summary>
        /// Reads the DomainsManager from CoreComponentsImporter on every access and keeps no copy.
        /// </summary>
        public DomainsManager QuoteControl
        {
            get
            {
                return CoreComponentsImporter.DomainsManager;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both registries already exist
        /// when the registrars use them, even though they are declared further down.
        /// </summary>
        private readonly ConverterRegistry<AssignerRegularity> sourceConverters =
            new ConverterRegistry<AssignerRegularity>();

        private readonly ConverterRegistry<AssignerRegularity> destConverters = 
            new ConverterRegistry<AssignerRegularity>();

        /// <summary>
        /// RoutingSubject is tested before AddressedSubject. A subject of neither type gives null,
        /// with nothing logged.
        /// </summary>
        public Domain OrderResourceAndAddCommand(Subject subject)
        {
            PriroraAssert.Assert(subject != null, "subject != null");

            RoutingSubject routingSubject = subject as RoutingSubject;
            if (routingSubject != null)
            {
                return ConvertRoutingSubject(routingSubject);
            }

            AddressedSubject addressedSubject = subject as AddressedSubject;
            if (addressedSubject != null)
            {
                return ConvertAddressedSubject(addressedSubject);
            }

            return null;
        }

        private Domain ConvertRoutingSubject(RoutingSubject routingSubject)
        {
            PriroraAssert.Assert(routingSubject != null, "routingSubject != null");

            // No converter is found when the IO style is None or when nothing is registered for
            // that regularity in the chosen direction. Either case returns null.
            ConvertRoutingSubjectToDomain converter = GetConverter(routingSubject.Regularity, ((Subject)routingSubject).IOStyle);
            if (converter == null)
            {
                return null;
            }

            // The delegate's result is logged and returned without any check.
            Domain result = converter(routingSubject);
            trace.TraceEvent(TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", result, routingSubject);
            return (result);
        }

        /// <summary>
        /// For example, IoStyle.Destination with regularity R looks R up only in destConverters. An
        /// IO style outside the three listed values throws.
        /// </summary>
        private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.None:
                    return null;
                case RoutingAssignerArgs.IoStyle.Source:
                    return sourceConverters.GetConverter(regularity);
                case RoutingAssignerArgs.IoStyle.Destination:
                    return destConverters.GetConverter(regularity);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain ConvertAddressedSubject(AddressedSubject addressedSubject)
        {
            PriroraAssert.Assert(addressedSubject != null, "addressedSubject != null");

            // Unlike the routing path, this lookup is not traced.
            return QuoteControl.GetDomain(addressedSubject.Address);
        }
    }
}
