/*
 * Converts subjects to domains as a shared component exported through MEF. Its importing
 * constructor passes two registries keyed by AssignerRegularity to every imported
 * IRegistersSubjectToDomainConverters: one for publishers (source) and one for subscribers
 * (destination). It then exposes itself through the static Instance. Routing subjects go to a
 * converter picked by IO style and regularity, and addressed subjects are looked up by address in
 * DomainsManager. Any other subject type yields null.
 */
namespace RoutingEngine.ClientServices {
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Routing.Remote;
	using PRIRORA.RoutingEngine.ClientServices.Subjects;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;
	using PRIRORA.UtilsLib.Composition;
	using System.Diagnostics;

	#endregion Using Directives

	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class RoutingSubjectToDomainConverter: ServerBootstrapComponent {
		private static RoutingSubjectToDomainConverter instance;
		private readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();
		private readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();

		[ImportingConstructor]
		private RoutingSubjectToDomainConverter([ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> converterRegistrars) {
			// Instance is assigned before the registrars run, so it is already set while
			// registration is still in progress.
			PriroraAssert.Assert(Instance == null, @"Instance == null");
			Instance = this;

			foreach(IRegistersSubjectToDomainConverters registrar in converterRegistrars) {
				registrar.RegisterSourceConverters(sourceConverters);
				registrar.RegisterDestConverters(destConverters);
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingSubjectToDomainConverter");

		public static RoutingSubjectToDomainConverter Instance {
			get { return instance;}
			private set { instance = value;}
		}
		public DomainsManager DomainsManager {
			get { return CoreComponentsImporter.DomainsManager;}
		}

		public Domain ConvertSubjectToDomain(Subject subject) {
			PriroraAssert.Assert(subject != null, @"subject != null");
			RoutingSubject routingSubject = subject as RoutingSubject;
			if (routingSubject != null) {
				return ConvertRoutingSubject(routingSubject);
			}
			AddressedSubject addressedSubject = subject as AddressedSubject;
			if (addressedSubject != null) {
				return ConvertAddressedSubject(addressedSubject);
			}
			return null;
		}

		private Domain ConvertRoutingSubject(RoutingSubject routingSubject) {
			PriroraAssert.Assert(routingSubject != null, @"routingSubject != null");
			// A null converter (IO style None, or a registry returning null for this regularity)
			// means no domain, and in that case nothing is traced.
			ConvertRoutingSubjectToDomain converter = GetConverter(routingSubject.Regularity, routingSubject.IOStyle);
			if (converter == null) {
				return null;
			}
			Domain domain = converter(routingSubject);
			trace.TraceEvent(TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", domain, routingSubject);
			return domain;
		}
		/// <summary>
		/// Publishers are served by the source registry and subscribers by the destination
		/// registry. An IoStyle value outside the three handled cases falls through to the
		/// ArgumentOutOfRangeException.
		/// </summary>
		private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle) {
			switch (ioStyle) {
				case RoutingAssignerArgs.IoStyle.None:
					return null;
				case RoutingAssignerArgs.IoStyle.Publisher:
					return sourceConverters.GetConverter(regularity);
				case RoutingAssignerArgs.IoStyle.Subscriber:
					return destConverters.GetConverter(regularity);
			}
			throw new ArgumentOutOfRangeException();
		}

		private Domain ConvertAddressedSubject(AddressedSubject addressedSubject) {
			PriroraAssert.Assert(addressedSubject != null, @"addressedSubject != null");
			// DomainsManager is read from CoreComponentsImporter on every access rather than being
			// stored in this object.
			return DomainsManager.GetDomain(addressedSubject.Address);
		}
	}
}
