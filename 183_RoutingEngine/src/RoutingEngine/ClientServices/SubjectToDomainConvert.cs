using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Class that registers a subject converter that converts subjects that contains
    /// region/subject information.
    /// </summary>
    internal sealed class ArbitrarySubjectsToDomainsMapper : SubjectsToDomainsMapper
    {
        #region Fields

        /// <summary>
        /// Context of the session.
        /// </summary>
        private readonly ISessionContext m_sessionContext;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ArbitrarySubjectsToDomainsMapper"/> class.
        /// </summary>
        public ArbitrarySubjectsToDomainsMapper(ISessionContext sessionContext)
        {
            m_sessionContext = sessionContext;
        }

        #endregion //Constructors

        #region Overridden

        /// <summary>
        /// Maps each subject to its domain, leaving out subjects without domain.
        /// </summary>
        /// <param name="subjectCollection">Subjects to map.</param>
        /// <returns>Map of subjects to domains.</returns>
        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection )
        {
            // A null collection gives a null map, unlike an empty collection, which gives the
            // shared empty map.
            if (subjectCollection == null)
            {
                m_sessionContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return null;
            }

            if (subjectCollection.Count == 0)
            {
                m_sessionContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return SubjectDomainMap.Empty;
            }

            // Works on a copy so that later changes to the caller's collection do not alter this
            // map.
            Subject[] inputSubjects = subjectCollection.CloneSubjects();
            List<KeyValuePair<Subject, Domain>> list = new List<KeyValuePair<Subject, Domain>>();
            // The list is filled eagerly, so every subject is converted exactly once here.
            list.AddRange(inputSubjects.Select(s => new KeyValuePair<Subject, Domain>(s, m_sessionContext.ConvertSubjectToDomain(s))));

            // Subjects whose conversion yields null are dropped, so the map can hold fewer
            // subjects than the input.
            return new SubjectDomainMap(list.Where(pair => pair.Value != null));
        }

        #endregion //Overridden
    }

    /// <summary>
    /// Extension methods for subject styles.
    /// </summary>
    internal static class SubjectStyleExtensions
    {
        /// <summary>
        /// Creates the mapper that converts subjects of the given style to domains.
        /// </summary>
        /// <param name="style">Style of the subjects.</param>
        /// <param name="sessionContext">Context of the session.</param>
        /// <returns>Mapper for the style.</returns>
        public static SubjectsToDomainsMapper CreateMapper(this SubjectStyle style, ISessionContext sessionContext)
        {
            switch (style)
            {
                // An undefined style is a caller error rather than a reason to fall back to some
                // mapper.
                case SubjectStyle.Undefined:
                    throw new System.InvalidOperationException("Style of routing must be specified.");

                case SubjectStyle.SingleSubject:
                    return new SingleSubjectToDomainsMapper(sessionContext);

                case SubjectStyle.SubjectRange:
                    return new SubjectRangeToDomainsMapper(sessionContext);

                case SubjectStyle.Region:
                    return new ArbitrarySubjectsToDomainsMapper(sessionContext);

                // Any style value added later must get a case here, or creating the mapper throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Converts subjects to domains using registered converters.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.Export(typeof(global::PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent))]
    internal sealed class RoutingSubjectToDomainConverter :
        PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponent
    {
        #region ConstFields

        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("RoutingSubjectToDomainConverter");

        #endregion ConstFields

        #region Fields

        /// <summary>
        /// The instance
        /// </summary>
        private static RoutingSubjectToDomainConverter s_instance;

        /// <summary>
        /// Source registry.
        /// </summary>
        private readonly ConverterRegistry<AssignerRegularity> m_sourceRegistry =
            new ConverterRegistry<AssignerRegularity>();

        /// <summary>
        /// Destination registry.
        /// </summary>
        private readonly ConverterRegistry<AssignerRegularity> m_destinationRegistry =
            new ConverterRegistry<AssignerRegularity>();

        #endregion //Fields

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static RoutingSubjectToDomainConverter Instance
        {
            get
            {
                return s_instance;
            }
            private set
            {
                s_instance = value;
            }
        }


        #region Constructors

        /// <summary>
        /// Registers the source and destination converters of all given registrars.
        /// </summary>
        /// <param name="converters">Registrars of converters.</param>
        [System.ComponentModel.Composition.ImportingConstructor]
        private RoutingSubjectToDomainConverter([System.ComponentModel.Composition.ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> converters)
        {
            // Only one instance may ever be constructed; a second composition would trip this
            // assertion and replace the static instance.
            PriroraAssert.Assert(Instance == null, "Instance == null");
            Instance = this;

            // Each registrar fills both registries; the order of registrars decides the order of
            // registration.
            foreach (IRegistersSubjectToDomainConverters converter in converters)
            {
                converter.RegisterSourceConverters(m_sourceRegistry);
                converter.RegisterDestConverters(m_destinationRegistry);
            }
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Gets the domains manager.
        /// </summary>
        public DomainsManager DomainsManager
        {
            get
            {
                return global::PRIRORA.SolraLor.CoreComponentsImporter.DomainsManager;
            }
        }
        #endregion //Properties

        #region Methods

        /// <summary>
        /// Converts a subject to its domain.
        /// </summary>
        /// <param name="subject">Subject to convert.</param>
        /// <returns>Domain of the subject or null.</returns>
        public Domain ConvertSubjectToDomain(Subject subject)
        {
            // Routing subjects are tried before addressed subjects; any other subject type maps to
            // no domain.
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
            // An undefined io style or an unregistered regularity gives no converter, and the
            // subject is then left out of any mapping.
            ConvertRoutingSubjectToDomain converter = GetConverter(routingSubject.Regularity, routingSubject.IOStyle);
            if (converter == null)
            {
                return null;
            }

            var domain = converter(routingSubject);

            // The domain from the converter may itself be null; it is traced and returned as it
            // is.
            s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", domain, routingSubject);
            return domain;
        }

        /// <summary>
        /// Gets the converter registered for the regularity and io style.
        /// </summary>
        /// <param name="regularity">Regularity of the subject.</param>
        /// <param name="ioStyle">Io style of the subject.</param>
        /// <returns>Converter or null.</returns>
        private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.Undefined:
                    return null;

                case RoutingAssignerArgs.IoStyle.Source:
                    return m_sourceRegistry.GetConverter(regularity);

                case RoutingAssignerArgs.IoStyle.Destination:
                    return m_destinationRegistry.GetConverter(regularity);

                default:
                    // An io style value with no case here throws rather than quietly mapping to
                    // nothing.
                    throw new ArgumentOutOfRangeException();
            }
        }


        private Domain ConvertAddressedSubject(AddressedSubject addressedSubject)
        {
            PriroraAssert.Assert(addressedSubject != null, "addressedSubject != null");

            // Addressed subjects bypass the registries and are looked up directly by address.
            return DomainsManager.GetDomain(addressedSubject.Address);
        }

        #endregion //Methods

    }
}
