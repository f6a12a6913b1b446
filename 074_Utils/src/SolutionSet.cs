using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Class to find Directory, search dlls or other file extension.
    /// Keeps those that are component assemblies in a MEF catalog.
    /// </summary>
    public class SolutionSet : ComposablePartCatalog
    {
        /// <summary>
        /// <c>TraceSource </c>
        /// </summary>
        private readonly TraceSource traceSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionSet"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="traceSource">Source to log load errors.</param>
        public SolutionSet(string path, string searchPattern = "*.dll", TraceSource traceSource = null)
        {
            this.traceSource = traceSource;

            IEnumerable<string> files;
            try
            {
                // ToArray lists the files at once, so a missing or unreadable folder fails here,
                // wrapped in InvalidOperationException, and not later during the loop.
                files = Directory.EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(String.Concat("Failed to create new ", typeof(SolutionSet)), e);
            }

            catalog = new AggregateCatalog();
            foreach (string file in files)
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(file);
                    try
                    {
                        // Assemblies that export no parts are left out, so the aggregate holds only
                        // component assemblies.
                        if (assemblyCatalog.Parts.ToArray().Length > 0)
                        {
                            catalog.Catalogs.Add(assemblyCatalog);
                            assemblyCatalog = null;
                        }
                    }
                    finally
                    {
                        assemblyCatalog?.Dispose();
                    }
                }

                catch (ReflectionTypeLoadException e)
                {
                    LogLoadError(e, file);
                }
                catch (BadImageFormatException e)
                {
                    LogLoadError(e, file);
                }
                catch (FileNotFoundException e)
                {
                    LogLoadError(e, file);
                }
        }

        void LogLoadError(Exception exception, string file)
        {
            if (traceSource != null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}", file, exception.Message);
            }
        }
        /// <summary>
        /// Gets the part definitions in the current <see cref="T:System.ComponentModel.Composition.Primitives.ComposablePartCatalog"/>.
        /// </summary>
        /// <returns>
        /// Returns <see cref="T:System.ComponentModel.Composition.Primitives.ComposablePartDefinition"/> that represents the collection of parts in the underlying <see cref="T:System.ComponentModel.Composition.Primitives.ComposablePartCatalog"/>.
        /// </returns>
        ///
        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                ThrowIfDisposed();
                return catalog.Parts;
            }
        }

        /// <summary>
        /// Releases the underlying catalog.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // A second Dispose returns early, so the catalog is never disposed twice.
                if (!disposing || disposed)
                    return;

                catalog.Dispose();
                catalog = null;
                disposed = true;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                // Parts is read after disposal would otherwise hit the null catalog; this check
                // turns that into ObjectDisposedException.
                throw new ObjectDisposedException(typeof(SolutionSet).ToString());
            }
        }

        /// <summary>
        /// Aggregated catalog of the component assemblies.
        /// </summary>
        private AggregateCatalog catalog;

        /// <summary>
        /// Whether this catalog has been disposed.
        /// </summary>
        private volatile bool disposed;
    }
}
