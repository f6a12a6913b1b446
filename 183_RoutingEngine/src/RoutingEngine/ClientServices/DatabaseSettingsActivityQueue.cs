namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Provides access to signals associated with <see cref="Subject"/>s.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IServerBootstrapComponent))]
    internal sealed class DatabaseSettingsActivityQueue : ServerBootstrapComponent
    {
        #region Fields

        /// <summary>
        /// The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutingSubjectToDomainConverter");
        /// <summary>
        /// This is set once by the composition container through the constructor. It stays null
        /// until this shared part has been created.
        /// </summary>
        private static DatabaseSettingsActivityQueue instance;

        /// <summary>
        /// The table used to convert routing subject regulars into domains.
        /// </summary>
        private readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();

        /// <summary>
        /// The table used to convert addressed regulars into domains.
        /// </summary>
        private readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseSettingsActivityQueue"/> class.
        /// </summary>
        [ImportingConstructor]
        private DatabaseSettingsActivityQueue([ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> converterRegistrars)
        {
            // The part is declared shared, so a second construction would mean a second container
            // and would overwrite the static instance.
            PriroraAssert.Assert(Instance == null, "Instance == null");

            Instance = this;

            // Every registrar adds to both the source and destination tables. A regularity
            // registered by several registrars ends up with whatever the registry keeps.
            foreach (var converterRegistrar in converterRegistrars)
            {
                converterRegistrar.RegisterSourceConverters(this.sourceConverters);
                converterRegistrar.RegisterDestConverters(this.destConverters);
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static DatabaseSettingsActivityQueue Instance
        {
            get { return instance; }

            private set { instance = value; }
        }

        /// <summary>
        /// Gets the domains manager.
        /// </summary>
        public DomainsManager ReplaceForm => CoreComponentsImporter.DomainsManager;

        #endregion Properties

        /// <summary>
        /// Gets a domain associated with the specified subject, or <c>null</c> if there
        /// is no domain associated with the specified subject.
        /// </summary>
        public Domain ViewOptions(Subject subject)
        {
            // The subject type decides the lookup: routing subjects go through the converter
            // tables, and addressed subjects are looked up by address.
            PriroraAssert.Assert(subject != null, "subject != null");

            {
                RoutingSubject routingSubject = subject as RoutingSubject;

                if (routingSubject != null)
                {
                    return this.GetRoutingSubjectDomain(routingSubject);
                }
            }

            {
                AddressedSubject addressedSubject = subject as AddressedSubject;

                if (addressedSubject != null)
                {
                    return this.GetAddressedSubjectDomain(addressedSubject);
                }
            }

            // Any other subject type has no domain.
            return null;
        }

        #region Methods

        /// <summary>
        /// Gets a domain associated with the specificed <see cref="RoutingSubject"/>,
        /// or null if there is no domain associated with the specified
        /// <see cref="RoutingSubject"/>.
        /// </summary>
        private Domain GetRoutingSubjectDomain(RoutingSubject routingSubject)
        {
            PriroraAssert.Assert(routingSubject != null, "routingSubject != null");

            ConvertRoutingSubjectToDomain converter = this.GetConverter(routingSubject.Regularity, routingSubject.IOStyle);

            // Without a converter for this regularity and direction, there is no domain rather
            // than an error.
            if (converter == null)
            {
                return null;
            }

            Domain domain = converter(routingSubject);

            // The converter's result is logged as is, and it may be null.
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", domain, routingSubject);

            return domain;
        }

        private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle)
        {
            // Input subjects use the source table and output subjects use the destination table. A
            // subject with no direction never resolves to a domain.
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.None:
                    return null;
                case RoutingAssignerArgs.IoStyle.Input:
                    return this.sourceConverters.GetConverter(regularity);
                case RoutingAssignerArgs.IoStyle.Output:
                    return this.destConverters.GetConverter(regularity);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets a domain associated with the specified <see cref="AddressedSubject"/>,
        /// or null if there is no domain associated with the specified domain.
        /// </summary>
        private Domain GetAddressedSubjectDomain(AddressedSubject addressedSubject)
        {
            PriroraAssert.Assert(addressedSubject != null, "addressedSubject != null");

            return ReplaceForm.GetDomain(addressedSubject.Address);
        }

        #endregion Methods
    }
}
