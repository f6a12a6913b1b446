/*
 * Interface for types that add source and destination converters to
 * ConverterRegistry<AssignerRegularity> registries; InheritedExport makes MEF export every
 * implementing class.
 */
using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
	[InheritedExport]
	public interface IRegistersSubjectToDomainConverters
	{
		void RegisterSourceConverters(ConverterRegistry<AssignerRegularity> registry);
		void RegisterDestConverters(ConverterRegistry<AssignerRegularity> registry);
	}
}
