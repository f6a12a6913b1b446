/*
 * Shared MEF component that resolves a subject to a domain. Its constructor records it as the
 * static Instance, asserting that none existed before. It then lets every imported register fill
 * two converter registries keyed by AssignerRegularity, one for source subjects and one for
 * destination subjects. A routing subject is sent by its IO style to the matching registry's
 * converter. An addressed subject is looked up by its address in the domains manager. Any other
 * subject type yields null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Both exports resolve to the one shared instance, so the bootstrap list and direct importers
    /// get the same converter.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingSubjectToDomainConverter : ServerBootstrapComponent
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingSubjectToDomainConverter");

        private static RoutingSubjectToDomainConverter instance;

        private readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();
        private readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();

        [ImportingConstructor]
        private RoutingSubjectToDomainConverter([ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> converterRegisters)
        {
            // Building a second instance would replace the static reference, so only one container
            // may create this component.
            PriroraAssert.Assert(Instance is null, nameof(Instance) + " == null");
            Instance = this;
            foreach (var converterRegister in converterRegisters)
            {
                // Each register adds to both registries, and the registers run in the order MEF
                // supplies them.
                converterRegister.RegisterSourceConverters(sourceConverters);
                converterRegister.RegisterDestConverters(destConverters);
            }
        }

        public static RoutingSubjectToDomainConverter Instance
        {
            get => instance;
            private set => instance = value;
        }

        /// <summary>
        /// Read from CoreComponentsImporter on every access, not stored in this object.
        /// </summary>
        public DomainsManager DomainsManager => CoreComponentsImporter.DomainsManager;

        /// <summary>
        /// The routing check runs before the addressed check, and each returns as soon as it
        /// matches.
        /// </summary>
        public Domain ConvertSubjectToDomain(Subject subject)
        {
            PriroraAssert.Assert(subject is object, nameof(subject) + " != null");
            
            if (subject is RoutingSubject routingSubject)
                return ConvertRoutingSubject(routingSubject);
            
            if (subject is AddressedSubject addressedSubject)
                return ConvertAddressedSubject(addressedSubject);

            return null;
        }

        private Domain ConvertRoutingSubject(RoutingSubject routingSubject)
        {
            PriroraAssert.Assert(routingSubject is object, nameof(routingSubject) + " != null");
            
            var convertRoutingSubjectToDomain = GetConverter(routingSubject.Regularity, ((Subject) routingSubject).IOStyle);
            // A missing converter, such as for an unknown IO style, ends the lookup with null and
            // writes no trace entry.
            if (convertRoutingSubjectToDomain is null) return null;

            var domain = convertRoutingSubjectToDomain(routingSubject);
            // The converter's result is traced and returned as is, even when it is null.
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", domain, routingSubject);
            return domain;
        }

        private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case IoStyle.IoStyle_Unknown:
                    return null;
                case IoStyle.IoStyle_Source:
                    return sourceConverters.GetConverter(regularity);
                case IoStyle.IoStyle_Destination:
                    return destConverters.GetConverter(regularity);
                default:
                    // IO style values other than the three listed throw instead of returning null.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain ConvertAddressedSubject(AddressedSubject addressedSubject)
        {
            PriroraAssert.Assert(addressedSubject is object, nameof(addressedSubject) + " != null");
            // The domains manager's result is returned unchecked, so the caller receives whatever
            // GetDomain gives for that address.
            return DomainsManager.GetDomain(addressedSubject.Address);
        }
    }
}
