/*
 * Builds a MEF CompositionContainer over the DLL and EXE files in the executable's directory and
 * composes an ImageScope<T> against it, which imports every T export. Composition errors are
 * traced, or printed to the console when no trace is given, and then rethrown.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class MenuItemLayout
    {
        /// <summary>
        /// If composing throws, the container and its catalog are disposed here before rethrowing,
        /// because the caller never receives the container.
        /// </summary>
        public static CompositionContainer ClearLine<T>(TraceSource trace)
        {
            var container = RemovePlugin(trace);
            try
            {
                return MenuItemLayout.ClearLine<T>(container, trace);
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
        /// Returns the same container it was given, so the call can be chained on an existing
        /// container.
        /// </summary>
        public static CompositionContainer ClearLine<T>(this CompositionContainer container, TraceSource trace)
        {
            DirectoryLayout.CloneServer(container != null);
            try
            {
                if (trace != null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, String.Format("{0}.{1} calling ComposeParts on {2}", "BootstrapComposition",
                         "Run", typeof(T)));
                }

                AttributedModelServices.ComposeParts(container, new ImageScope<T>());
            }
            catch (CompositionException ex)
            {
                if (trace != null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
                else
                {
                    Console.WriteLine(ex.ToString());
                }
                // A bare throw keeps the original stack trace, and the exception still reaches the
                // caller after it is logged.
                throw;
            }
            return container;
        }

        public static CompositionContainer RemovePlugin(TraceSource trace)
        {
            string directory = ProcessUtil.ExecutableDirectory;
            // Two ToolboxResolver catalogs, one for *.dll and one for *.exe, are combined so that
            // parts are found in either file type.
            return new CompositionContainer(new AggregateCatalog(new ComposablePartCatalog[] { new ToolboxResolver(directory, "*.dll", trace), new ToolboxResolver(directory, "*.exe", trace) }));
        }
    }
}
