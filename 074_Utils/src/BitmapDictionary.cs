/*
 * Builds a composition container whose catalog combines the executable directory's .dll and .exe
 * files, then composes a StoreDesigner<T> bootstrap part into it. The one-argument
 * ReplaceCondition<T> first creates the container with ChangeCondition and then calls the
 * extension overload. If that overload throws, it disposes the container and its catalog before
 * rethrowing, so the caller owns a container only when composition succeeds. Composition errors go
 * to the trace source when one is given, otherwise to the console.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class BitmapDictionary
    {
        public static CompositionContainer ReplaceCondition<T>(TraceSource traceSource)
        {
            var container = ChangeCondition(traceSource);
            try
            {
                return container.ReplaceCondition<T>(traceSource);
            }
            catch
            {
                // The catalog is read before the container is disposed and is then disposed on its
                // own, so a failed composition leaves neither open.
                var catalog = container.Catalog;
                container.Dispose();
                if (catalog != null)
                    catalog.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Compose a bootstrap part of the given type into the container
        /// </summary>
        public static CompositionContainer ReplaceCondition<T>(this CompositionContainer
            container, TraceSource traceSource)
        {
            NetworkInvoker.ExitContext(container != null);
            try
            {
                if (traceSource != null)
                    traceSource.TraceEvent(TraceEventType.Information, 0, string.Format
                        ("{0}.{1} calling ComposeParts on {2}", "BootstrapComposition", 
                        "Run", typeof(T)));
                // Composing a fresh StoreDesigner<T> fills its imports from the container's
                // catalog. This is where a CompositionException arises.
                container.ComposeParts(new[] {new StoreDesigner<T>()});
            }
            catch (CompositionException e)
            {
                if (traceSource != null)
                    traceSource.TraceEvent(TraceEventType.Error, 0, e.ToString());
				else
					Console.WriteLine (e.ToString ());
                // The exception is rethrown after logging, so the caller still sees the failure.
                throw;
            }
            return container;
        }

        /// <summary>
        /// Create the composition container
        /// </summary>
        public static CompositionContainer ChangeCondition(TraceSource
            traceSource)
        {
            var directory = ProcessUtil.ExecutableDirectory;
            return new CompositionContainer(new AggregateCatalog(
                new DriveCollection(directory, "*.dll", traceSource),
                // Add the main exe in case an assembly exports something
                // useful from the main executable
                new DriveCollection(directory, "*.exe", traceSource)));
        }
    }
}
