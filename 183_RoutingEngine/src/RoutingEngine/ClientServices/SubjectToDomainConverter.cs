/*
 * Shared MEF bootstrap component that resolves subjects to domains and publishes itself through
 * the static Instance property as soon as it is constructed. At composition, every imported
 * registrar fills two converter registries keyed by regularity: one for ingress subjects and one
 * for egress subjects. GetDomain dispatches on the subject's runtime type. Routing subjects go
 * through the registry that matches their I/O style, addressed subjects are looked up by address
 * in the imported domains manager, and any other subject yields null.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices {
    /// <summary>
	/// Discovers and provides access to plugged/implemented types that implement <see cref="IRegistersSubjectToDomainConverters"/>.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	[Export]
	internal sealed class SubjectToDomainConverter : ServerBootstrapComponent 
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("RoutingSubjectToDomainConverter");

        private static SubjectToDomainConverter instance;
		
		private readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();
		private readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();


		[ImportingConstructor]
		private SubjectToDomainConverter([ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> registrars) {
			// Only one instance may be composed. Instance stays null until composition runs, so
			// callers that read it earlier get null.
			PriroraAssert.Assert(Instance == null, "Instance == null");
			Instance = this;

			// Compose multiple converters
			foreach (IRegistersSubjectToDomainConverters registrar in registrars) {
				registrar.RegisterSourceConverters(sourceConverters);
				registrar.RegisterDestConverters(destConverters);
			}
		}

		public static SubjectToDomainConverter Instance {
			get { return instance; }
			private set { instance = value; }
		}

		/// <summary>
		/// Gets the domains manager imported from the core components.
		/// </summary>
		public DomainsManager DomainsManager {
			get { return CoreComponentsImporter.DomainsManager; }
		}

		public Domain GetDomain(Subject subject) {
			PriroraAssert.Assert(subject != null, "subject != null");

			RoutingSubject routingSubject;
			// The routing-subject test comes first, so a subject that is also an AddressedSubject
			// is converted through the registries.
			if ((routingSubject = subject as RoutingSubject) != null) {
				return ConvertRoutingSubject(routingSubject);
			}

			AddressedSubject addressedSubject;
			if ((addressedSubject = subject as AddressedSubject) != null) {
				return ConvertAddressedSubject(addressedSubject);
			}

			return null;
		}

		private Domain ConvertRoutingSubject(RoutingSubject routingSubject) {
			PriroraAssert.Assert(routingSubject != null, "routingSubject != null");

			ConvertRoutingSubjectToDomain converter = GetConverter(routingSubject.Regularity, routingSubject.IOStyle);
			// An undecided I/O style, or a regularity with no registered converter, gives null
			// rather than an error.
			if (converter == null) {
				return null;
			}

			Domain domain = converter(routingSubject);
			// The trace is written for every converter call, including calls whose converter
			// returns null.
			Log.TraceEvent(TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", domain, routingSubject);
			return domain;
		}

		private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle) {
			switch (ioStyle) {
				case RoutingAssignerArgs.IoStyle.Undecided:
					return null;
				case RoutingAssignerArgs.IoStyle.Ingress:
					return sourceConverters.GetConverter(regularity);
				case RoutingAssignerArgs.IoStyle.Egress:
					return destConverters.GetConverter(regularity);
				default:
					// I/O style values other than Undecided, Ingress and Egress throw.
					throw new ArgumentOutOfRangeException();
			}
		}

		private Domain ConvertAddressedSubject(AddressedSubject addressedSubject) {
			PriroraAssert.Assert(addressedSubject != null, "addressedSubject != null");
			return DomainsManager.GetDomain(addressedSubject.Address);
		}
	}
}
