using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Resolves domains for <see cref="Subject"/>s.
    /// </summary>
    [Export]
    [Export(typeof(SymbolContextStubLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FormDictionaryRegistryTree : SymbolContextStubLoader
    {
        /// <summary>
        /// Trace source.
        /// </summary>
        private static readonly SeverityTraceSource
            trace = new SeverityTraceSource("RoutingSubjectToDomainConverter", true);

        /// <summary>
        /// Dictionary by UDP names.
        /// </summary>

        private readonly ActivityTableRegistryTree<AssignerRegularity> udpRegistry = new ActivityTableRegistryTree<AssignerRegularity>();

        /// <summary>
        /// Dictionary by paths.
        /// </summary>
        private readonly ActivityTableRegistryTree<AssignerRegularity> fileRegistry = new ActivityTableRegistryTree<AssignerRegularity>();

        /// <summary>
        /// Used to look up domains by addresses.
        /// </summary>
        private readonly DomainsManager domainsManager;

        /// <summary>
        /// Constructs a new resolver utilizing the provided parameters.
        /// </summary>
        [ImportingConstructor]
private FormDictionaryRegistryTree([Import] DomainsManager domainsManager, [ImportMany] IEnumerable<TeltanexStackRegistryTree> registrars)
        {
            // Each shared construction overwrites the static Instance, so the last instance MEF
            // creates is the one exposed.
            this.domainsManager = domainsManager;
            // Instance is set before the registrars run, so a registrar that reads it during
            // registration sees this object with its registries still filling.
            Instance = this;

            // Every imported registrar fills both registries, once for the UDP style and once for
            // the file style; the order follows the import sequence.
            foreach (TeltanexStackRegistryTree registrar in registrars)
            {
                registrar.UnregisterEditor(udpRegistry);
registrar.InsertPane(fileRegistry);
            }
        }

        public static FormDictionaryRegistryTree Instance { get; private set; }

        /// <summary>
        /// The addresses by domains.
        /// </summary>
        public DomainsManager SaveDatabaseAndTestStream => domainsManager;

        /// <inheritdoc />
        public Domain FindTextFileAndTestStream(Subject subject)
        {
            // Routing subjects are tried first; a subject that is both routing and addressed
            // resolves by style, never by address.
            var routingSubject = subject as RoutingSubject;
            if (ReferenceEquals(routingSubject, null))
            {
                // Check if domain has address:
                var addressedSubject = subject as AddressedSubject;
                if (ReferenceEquals(addressedSubject, null))
                {
                    // A subject that is neither routing nor addressed, including null, has no
                    // domain.
                    return null;
                }
                return ResolveAddressedSubject(addressedSubject);
            }

            return ResolveRoutingSubject(routingSubject);
        }

        /// <summary>
        /// Gets the resolver function for the provided regularity and IO style.
        /// </summary>
        /// <param name="regularity">The regularity to use.</param>
        /// <param name="ioStyle">The IO style to use.</param>
        private DomainSetRegistryTree GetResolver(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle)
        {
            // The none style has no resolver; unknown enum values throw rather than silently
            // resolve nothing.
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.none:
                    return null;
                case RoutingAssignerArgs.IoStyle.udp:
                    return udpRegistry.DetachBookmark(regularity);
                case RoutingAssignerArgs.IoStyle.file:
                    return fileRegistry.DetachBookmark(regularity);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Resolves a domain for the provided <see cref="AddressedSubject"/>.
        /// </summary>
        private Domain ResolveAddressedSubject(AddressedSubject subject)
        {
            // The domain comes from the domains manager by the subject's address alone.
            return SaveDatabaseAndTestStream.GetDomain(subject.Address);
        }

        /// <summary>
        /// Resolves a domain for the provided <see cref="RoutingSubject"/>.
        /// </summary>
        private Domain ResolveRoutingSubject(RoutingSubject subject)
        {
            DomainSetRegistryTree resolver = GetResolver(subject.Regularity, subject.IOStyle);
            // With no resolver for the style and regularity, the subject has no domain and nothing
            // is traced.
            if (ReferenceEquals(resolver, null))
            {
                return null;
            }

            Domain domain = resolver(subject);
            // Tracing is verbose and happens even when the resolver returns null.
            trace.TraceEvent(TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"",
                domain, subject);
            return domain;
        }
    }
}
