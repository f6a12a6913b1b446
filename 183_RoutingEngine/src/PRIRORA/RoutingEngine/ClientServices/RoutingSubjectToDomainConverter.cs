/*
 * A shared MEF bootstrap component that turns subjects into domains. During composition it stores
 * itself in the static Instance. It then lets every imported registrar fill two registries keyed
 * by AssignerRegularity, one for source converters and one for destination converters. A
 * RoutingSubject is resolved by choosing a registry from its IoStyle and invoking the converter
 * found there. An AddressedSubject is looked up by address in DomainsManager. Any other subject
 * type, or a missing converter, yields null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
namespace PRIRORA.RoutingEngine.ClientServices
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class RoutingSubjectToDomainConverter : IServerBootstrapComponent
    {
        /// <summary>
        /// Assigned in the constructor, so it stays null until MEF composes this part. With the
        /// Shared creation policy, composition happens once per container.
        /// </summary>
        public static RoutingSubjectToDomainConverter Instance { get; private set; }

        static readonly SeverityTraceSource severityTraceSource = new SeverityTraceSource("RoutingSubjectToDomainConverter");
        readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();
        readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();
        readonly DomainsManager domainsManager;

        #region .ctor

        [ImportingConstructor]
        RoutingSubjectToDomainConverter([Import] 
            DomainsManager domainsManager, 
            [ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> registrars)
        {
            Instance = this;
            this.domainsManager = domainsManager;
            // Each registrar adds entries to both registries before the next registrar runs, so
            // the registries are complete once construction returns.
            foreach (IRegistersSubjectToDomainConverters registrar in registrars)
            {
                registrar.RegisterSourceConverters(sourceConverters);
                registrar.RegisterDestConverters(destConverters);
            }
        }
        #endregion

        #region Public Properties

        public DomainsManager DomainsManager
        {
            get
            {
                return domainsManager;
            }
        }

        #endregion

        #region Public Methods

        public Domain ConvertSubjectToDomain(Subject query)
        {
            // The RoutingSubject test runs first, so a subject matching both types takes the
            // converter path instead of the address lookup.
            var routingSubject = query as RoutingSubject;

            if (routingSubject != null)
            {
                return ConvertRoutingSubject(routingSubject);
            }

            var commandSubject = query as AddressedSubject;

            if (commandSubject != null)
            {
                return ConvertAddressedSubject(commandSubject);
            }

            return null;
        }

        Domain ConvertRoutingSubject(RoutingSubject routingSubject)
        {
            ConvertRoutingSubjectToDomain converter = GetConverter(routingSubject.Regularity, routingSubject.IOStyle);

            if (converter == null)
            {
                return null;
            }

            // A null result from the converter is returned unchanged, and the format call traces
            // it as an empty name.
            Domain domain = converter(routingSubject);

            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "Found domain \"{0}\" associated with \"{1}\"", domain, routingSubject);

            return domain;
        }

        ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity assignerRegularity, IoStyle ioStyle)
        {
            // NONE deliberately gives no converter. LOCAL_IO selects the source registry and
            // SYSTEM_IO the destination registry. Any other value throws instead of returning
            // null.
            switch (ioStyle)
            {
                case IoStyle.NONE:
                    {
                        return null;
                    }
                case IoStyle.LOCAL_IO:
                    {
                        return sourceConverters.GetConverter(assignerRegularity);
                    }
                case IoStyle.SYSTEM_IO:
                    {
                        return destConverters.GetConverter(assignerRegularity);
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }
        }

        Domain ConvertAddressedSubject(AddressedSubject routingSubject)
        {
            // Goes through the DomainsManager property, which returns the injected field.
            return DomainsManager.GetDomain(routingSubject.Address);
        }

        #endregion // Public Methods
    }
}
