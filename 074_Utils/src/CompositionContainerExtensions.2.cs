/*
 * Builds MEF containers over the executable's directory and composes a ComposablePart<T> into
 * them, so that part imports every export of T. CreateContainer aggregates two
 * SafeDirectoryCatalog instances, one for .dll and one for .exe files, and the parameterless
 * ComposeImports feeds that new container into the extension overload.
 */
namespace PRIRORA.UtilsLib
{
	using System.Diagnostics;
	using System.ComponentModel.Composition.Hosting;
	using System.ComponentModel.Composition.Primitives;
	using PRIRORA.UtilsLib;
	using System.ComponentModel.Composition;

	public static class CompositionContainerExtensions
	{
		public static CompositionContainer ComposeImports<T>(TraceSource trace = null)
		{
			return ComposeImports<T>(CreateContainer(trace), trace);
		}

		/// <summary>
		/// Composes a part importing all exports of <typeparamref name="T"/> into the container.
		/// </summary>
		/// <param name="container"></param>
		/// <param name="trace"></param>
		/// <returns></returns>
		public static CompositionContainer ComposeImports<T>(this CompositionContainer container, TraceSource trace = null)
		{
			var target = container;
			// ComposeParts fills the new part's imports from the container's catalogs, and only
			// the container is returned to the caller.
			AttributedModelServices.ComposeParts(target, new ComposablePart<T>());

			return container;
		}

		public static CompositionContainer CreateContainer(TraceSource trace = null)
		{
			var directory = ProcessUtil.ExecutableDirectory;

			return new CompositionContainer(
				new AggregateCatalog(
					new SafeDirectoryCatalog(directory, "*.dll", trace),
					new SafeDirectoryCatalog(directory, "*.exe", trace)));
		}
	}
}
