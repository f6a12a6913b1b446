/*
 * Composes an ImportManyLoader<T> into a given or newly built MEF container, so the container
 * fills the loader with the exports of T, and returns that container; the non-generic overload
 * uses ComponentSettings.
 */
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
	public static class CompositionHelper
	{
		public static CompositionContainer Compose(CompositionContainer container = null)
		{
			return Compose<ComponentSettings>(container);
		}
		public static CompositionContainer Compose<T>(CompositionContainer container = null)
		{
			if (container == null)
				container = CreateDefaultContainer();

			AttributedModelServices.ComposeParts(container, new ImportManyLoader<T>());
			return container;
		}

		public static CompositionContainer CreateDefaultContainer()
		{
			// Aggregates two EmulatorSerializer catalogs built with "." and the patterns "*.dll"
			// and "*.exe", with no extra export providers.
			return new CompositionContainer(new AggregateCatalog(new EmulatorSerializer(".", "*.dll"), new EmulatorSerializer(".", "*.exe")), new ExportProvider[0]);
		}
	}
}
