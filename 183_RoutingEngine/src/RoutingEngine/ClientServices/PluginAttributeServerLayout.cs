using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     Converts subjects to domains using the default conversion strategy
    ///     but without support for conversion providers.
    /// </summary>
    /// <remarks>
    ///     This implementation has the domain manager as a dependency
    ///     and therefore is the only default implementation that can
    ///     create domains from scratch.
    /// </remarks>
    [Export(typeof(FileListServerLayout))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PluginAttributeServerLayout : FileListServerLayout
    {
        /// <summary>
        ///     Initializes a new instance of the <see
        ///     cref="PluginAttributeServerLayout"/> class.
        /// </summary>
        /// <param name="domainsManager">
        ///     The domain manager used inside the domain factories.
        /// </param>
        /// <param name="factoryProviders">
        ///     A sequence of objects through which this instance can
        ///     subscribe for domain factory changes.
        /// </param>
        [ImportingConstructor]
        private PluginAttributeServerLayout([Import] DomainsManager domainsManager, [ImportMany] IEnumerable<BitmapFactoryServerLayout> factoryProviders)
        {
            this.domainsManager = domainsManager;
            // Instance is overwritten by every construction; with CreationPolicy.Shared one
            // container gives one instance, but a second container replaces it.
            Instance = this;

            // Each provider registers into both tables before the constructor returns, so
            // factories are in place before the first lookup.
            foreach (var factoryProvider in factoryProviders)
            {
                // PrintStub fills the output-direction table and DisconnectAspect the
                // input-direction table; GetFactory reads them by the same split.
                factoryProvider.PrintStub(subjectHandlerFactories);
                factoryProvider.DisconnectAspect(messageHandlerFactories);
            }
        }

        private readonly BitmapQueueServerLayout<AssignerRegularity>
            subjectHandlerFactories = new BitmapQueueServerLayout<AssignerRegularity>(),
            messageHandlerFactories = new BitmapQueueServerLayout<AssignerRegularity>();

        private readonly DomainsManager domainsManager;
        
        /// <summary>
        ///     Gets the most recently created instance of this class.
        /// </summary>
        /// <value>
        ///     The shared instance.
        /// </value>
        public static PluginAttributeServerLayout Instance { get; private set; }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingSubjectToDomainConverter", true);

        /// <summary>
        ///     Gets the domain manager used when requesting domains.
        /// </summary>
        /// <value>
        ///     The domain manager.
        /// </value>
        public DomainsManager CheckMemory
        {
            get
            {
                return domainsManager;
            }
        }

        /// <summary>
        ///     Retrieves the domain associated with the specified subject.
        /// </summary>
        /// <param name="subject">
        ///     A subject.
        /// </param>
        /// <returns>
        ///     The domain associated with the provided subject
        ///     or <see langword="null"/> if such a domain could not be found
        ///     or this instance could otherwise not provide such a domain.
        /// </returns>
        public Domain CleanXmlFile(Subject subject)
        {
            // RoutingSubject is tried before AddressedSubject; any other Subject type, or null,
            // yields null.
            var routingSubject = subject as RoutingSubject;

            if (routingSubject != null)
            {
                return GetRoutingSubjectDomain(routingSubject);
            }

            var addressedSubject = subject as AddressedSubject;

            if (addressedSubject != null)
            {
                return GetAddressedSubjectDomain(addressedSubject);
            }

            return null;
        }

        private Domain GetRoutingSubjectDomain(RoutingSubject routingSubject)
        {
            // The factory is chosen by both regularity and IO direction; a missing registration
            // yields null rather than an exception.
            var factory = GetFactory(routingSubject.Regularity, routingSubject.IOStyle);

            if (factory == null)
            {
                return null;
            }

            // The factory result may itself be null; it is traced and returned as is.
            var domain = factory(routingSubject);

            trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Found domain \"{0}\" associated with \"{1}\"",
                domain,
                routingSubject);

            return domain;
        }

        private NodeOptionsServerLayout GetFactory(AssignerRegularity regularity, IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                // A subject with no IO direction has no factory and so no domain.
                case IoStyle.None:

                    return null;
                case IoStyle.Output:
                    return subjectHandlerFactories.SearchPartition(regularity);
                case IoStyle.Input:
                    return messageHandlerFactories.SearchPartition(regularity);

                default:

                    // Only IoStyle values outside None, Output and Input reach this point.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain GetAddressedSubjectDomain(AddressedSubject addressedSubject)
        {
            Address address;
            // An address string that does not parse yields null; only a parsed address is passed
            // to the domains manager.
            return !Address.TryParse(addressedSubject.AddressString, out address) ? null : CheckMemory.GetDomain(address);
        }
    }
}
