using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Extensions to the CompositionContainer.
    /// </summary>
    public static class CompositionContainerExtensions
    {
        /// <summary>
        /// Create a new composition container that composes the parts for the implemented server.
        /// </summary>
        public static CompositionContainer Compose<T>(TraceSource traceSource)
        {
            var container = CreateContainer(traceSource);
            try
            {
                return Compose<T>(container, traceSource);
            }
            catch
            {
                var catalog = container.Catalog;
                container.Dispose();
                if (catalog != null)
                    catalog.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The container is returned so the call can be chained.
        /// </summary>
        public static CompositionContainer Compose<T>(this CompositionContainer container,
                                                                    TraceSource traceSource)
        {
            PriroraAssert.Assert(container != null);

            try
            {
                traceSource?.TraceEvent(TraceEventType.Information,
                                                 0,
                                                 string.Format("{0}.{1} calling ComposeParts on {2}",
                                                             "BootstrapComposition",
                                                             "Run",
                                                             typeof(T)));

                AttributedModelServices.ComposeParts(container, new ServerBootstrapCompositionContainerHelper<T>());
            }
            catch (CompositionException x)
            {
                // A composition failure is logged to the trace source, or to the console without
                // one, and then rethrown unchanged.
                if (traceSource != null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, x.ToString());
                }
                else
                {
                    System.Console.WriteLine(x.ToString());
                }

                throw;
            }

            return container;
        }

        /// <summary>
        /// Create the container.
        /// </summary>
        public static CompositionContainer CreateContainer(TraceSource traceSource)
        {
            // Both catalogs scan the same folder, one for libraries and one for executables.
            string e = ProcessUtil.ExecutableDirectory;

            CompositionContainer container = new CompositionContainer(
                new AggregateCatalog(
                    // Add all of the dynamic libraries in the directory we are in to the catalog.
                    new ServerCatalog(e, "*.dll", traceSource),
                    // Add all of the programs in the directory we are in to the catalog.
                    new ServerCatalog(e, "*.exe", traceSource)));
            return container;
        }
    }
}
