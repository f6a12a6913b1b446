/*
 * Builds a MEF catalog from the assemblies in one directory and serves their parts until it is
 * disposed. The constructor lists the matching files and wraps each one in an AssemblyCatalog. It
 * keeps only the catalogs that yield at least one part, inside a private AggregateCatalog, and
 * logs and skips files that fail to load. Parts forwards to that aggregate, and Dispose releases
 * it, after which Parts throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.Hosting;

namespace PRIRORA.UtilsLib
{
    public class DriveCollection : ComposablePartCatalog
    {
        /// <summary>
        /// Optional; when it is null, every load-error log call does nothing.
        /// </summary>
        private readonly TraceSource trace;
        /// <summary>
        /// Set once Dispose(true) has run; it guards Parts and repeat disposal.
        /// </summary>
        private volatile bool disposed;
        private AggregateCatalog catalog;

        /// <summary>
        /// Only files directly in path are searched, not subfolders; searchPattern defaults to
        /// every .dll.
        /// </summary>
        public DriveCollection(string path, string searchPattern = "*.dll", TraceSource traceSource = null)
        {
            this.trace = traceSource;

            string[] files;
            try
            {
                files = Directory.EnumerateFiles(path, searchPattern,
                                                SearchOption.TopDirectoryOnly)
                                                .ToArray();
            }
            catch (Exception x)
            {
                // Any failure to enumerate, such as a missing directory or denied access, surfaces
                // as InvalidOperationException with the original as inner exception.
                throw new InvalidOperationException(
                        "Failed to create new " + typeof(DriveCollection),
                        x);
            }

            this.catalog = new AggregateCatalog();
            foreach (string file in files)
            {
                // Only ReflectionTypeLoadException, BadImageFormatException and
                // FileNotFoundException are logged and skipped; any other exception from a file
                // escapes the constructor.
                try
                {
                    AssemblyCatalog assemblyCatalog = new AssemblyCatalog(file);

                    try
                    {
                        // Force MEF to load the plugin and figure out if there are any 
                        // exports. Good assemblies will not throw the 
                        // RuntimeLoaderException.
                        if (assemblyCatalog.Parts.ToArray().Length > 0)
                        {
                            this.catalog.Catalogs.Add(assemblyCatalog);
                            // Nulling the local hands ownership to the aggregate, so the finally
                            // block does not dispose a catalog that is now in use.
                            assemblyCatalog = null;
                        }
                    }
                    finally
                    {
                        // Disposes catalogs that had no parts or that threw while their parts were
                        // listed.
                        assemblyCatalog?.Dispose();
                    }
                }
                catch (ReflectionTypeLoadException typeLoadException)
                {
                    LogLoadError(typeLoadException, file);
                }
                catch (BadImageFormatException badImageException)
                {
                    LogLoadError(badImageException, file);
                }
                catch (FileNotFoundException fileNotFoundException)
                {
                    LogLoadError(fileNotFoundException, file);
                }
            }
        }

        private void LogLoadError(Exception exception, string file)
        {
            this.trace?.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "Caught exception loading {0}: {1}", 
                    file, 
                    exception.Message);
        }

        /// <summary>
        /// Overload chosen for ReflectionTypeLoadException; besides its message, it writes each
        /// entry of LoaderExceptions as a Warning.
        /// </summary>
        private void LogLoadError(ReflectionTypeLoadException exception, string file)
        {
            this.trace?.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Caught exception loading {0}: {1}",
                    file,
                    exception.Message);

            this.trace?.TraceEvent(
                                    TraceEventType.Warning, 
                                    0, 
                                    "Loader exceptions are:");
            foreach (Exception loaderException in exception.LoaderExceptions)
            {
                this.trace?.TraceEvent(
                                        TraceEventType.Warning, 
                                        0, 
                                        "    " + loaderException.Message);
            }
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                // After disposal catalog is null, so the check comes first and throws
                // ObjectDisposedException instead.
                ThrowIfDisposed();

                return catalog.Parts;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification="Silly rule")]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Calls from the finalizer path and repeat calls only reach base.Dispose, so the
                // aggregate is released once.
                if (!disposing || disposed)
                {
                    return;
                }

                catalog.Dispose();
                catalog = null;
                disposed = true;
            }
            finally
            {
                // Runs even if disposing the aggregate throws.
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(DriveCollection).ToString());
            }
        }
    }
}
