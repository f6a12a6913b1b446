/*
 * InheritedExport exports each non-abstract subclass as a ParameterFactory, so
 * ParameterFactoryRegistry imports it.
 */
using System.ComponentModel.Composition;

namespace PRIRORA.IODevice.Control;

[InheritedExport(typeof(ParameterFactory))]
public abstract class CustomParameterFactory : ParameterFactory
{
	protected CustomParameterFactory()
	{
	}
}
