/*
 * Builds MEF composition containers over the executable directory's .dll and .exe files and
 * composes a new BookmarkTable<T> into them. Composition failures go to the trace source, or to
 * the console without one, before being rethrown.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public static class StreamTable
    {
        public static CompositionContainer LoadCommand<T>(TraceSource trace = null)
        {
            // With no container given, one is built over the executable directory, and the same
            // trace source feeds both the catalogs and error logging.
            return LoadCommand<T>(CleanEditor(trace), trace);
        }

        public static CompositionContainer LoadCommand<T>(this CompositionContainer container, TraceSource trace = null)
        {
            LineLoader.ListView(container != null);

            try
            {
                // The composed BookmarkTable<T> instance is not kept; only the container is
                // returned.
                container.ComposeParts(new BookmarkTable<T>());
            }

            catch (System.ComponentModel.Composition.CompositionException ex)
            {
                if (trace != null)
                    trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                else
                    Console.WriteLine(ex.ToString());

                // A bare throw keeps the original stack trace, so callers see the composition
                // error itself after it has been logged.
                throw;
            }

            return container;
        }

        /// <summary>
        /// Creates a new instance of `System.ComponentModel.Composition.Hosting.CompositionContainer`.
        /// </summary>
        public static CompositionContainer CleanEditor(TraceSource trace = null)
        {
            string directory = PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory;
            return new CompositionContainer(new System.ComponentModel.Composition.Hosting.AggregateCatalog(new EmulatorSet(directory, "*.dll", trace), new EmulatorSet(directory, "*.exe", trace)));
        }
    }
}
