using System;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Reflection;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// ServerCatalog that allows you to control how bootstrap loads stuff.
    /// </summary>
    public class ServerCatalog : ComposablePartCatalog
    {
        /// <summary>
        /// Backing store for TraceSource property.
        /// </summary>
        private readonly TraceSource traceSource;
        /// <summary>
        /// Backing store for Disposed property.
        /// </summary>
        private volatile bool disposed;
        /// <summary>
        /// Backing store for the AggregateCatalog we manage.
        /// </summary>
        private AggregateCatalog catalog;

        /// <summary>
        /// Create a new ServerCatalog.
        /// </summary>
        /// <param name="directory">Directory to load from.</param>
        /// <param name="searchPattern">File name pattern.</param>
        /// <param name="traceSource">Diagnostics.</param>
        public ServerCatalog(string directory, string searchPattern = "*.dll",
            TraceSource traceSource = null)
        {
            this.traceSource = traceSource;

            IEnumerable<string> e;

            // Try and load up the assemblies.
            try
            {
                // ToArray forces the enumeration inside the try block. A bad or missing directory
                // then surfaces as InvalidOperationException with the cause as inner exception.
                e = Directory
                        .EnumerateFiles(directory,
                                        searchPattern,
                                        SearchOption.TopDirectoryOnly)
                                        .ToArray();
            }
            catch (Exception x)
            {
                throw new InvalidOperationException("Failed to create new " +
                                                    typeof(ServerCatalog), x);
            }

            this.catalog = new AggregateCatalog();

            // For every assembly, try and add the BootstrapServer types in the assembly.
            foreach (string ab in e)
            {
                try
                {
                    // Only the three load failures caught below are skipped and logged. Any other
                    // exception from a file aborts construction.
                    AssemblyCatalog ac = new AssemblyCatalog(ab);

                    try
                    {
                        // If there is something useful exported to MEF
                        if (ac.Parts.ToArray().Length != 0)
                        {
                            // Assemblies that export no parts are left out, so they never reach the
                            // aggregate catalog.
                            this.catalog.Catalogs.Add(ac);
                            ac = null;
                        }
                    }
                    finally
                    {
                        ac?.Dispose();
                    }
                }
                catch (ReflectionTypeLoadException ad)
                {
                    // The static type here selects the overload that also lists each loader
                    // exception.
                    LogLoadException(ad, ab);
                }
                catch (BadImageFormatException ae)
                {
                    LogLoadException(ae, ab);
                }
                catch (FileNotFoundException af)
                {
                    LogLoadException(af, ab);
                }
            }
        }

        /// <summary>
        /// Log exceptions related to failures to load a MEF part defintion from a dll.
        /// </summary>
        /// <param name="exception">The exception that was caught.</param>
        /// <param name="fileName">The name of the dynamic library that caused the exception.</param>
        private void LogLoadException(Exception exception, string fileName)
        {
            // Logging needs a trace source. Without one, load failures pass silently.
            this.traceSource?.TraceEvent(TraceEventType.Warning,
                                             0,
                                             string.Format("Caught exception loading {0}: {1}",
                                                         fileName, exception.Message));
        }

        /// <summary>
        ///     Handle a specific catch for the ReflectionTypeLoadException.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="fileName">The assembly we attempted to load.</param>
        private void LogLoadException(ReflectionTypeLoadException exception, string fileName)
        {
            this.traceSource?.TraceEvent(TraceEventType.Warning,
                                             0,
                                             string.Format("Caught exception loading {0}: {1}",
                                                         fileName,
                                                         exception.Message));

            this.traceSource?.TraceEvent(TraceEventType.Warning, 0, "Loader exceptions are:");

            foreach (Exception e in exception.LoaderExceptions)
            {
                this.traceSource?.TraceEvent(TraceEventType.Warning, 0, string.Format("    {0}", e.Message));
            }
        }

        /// <summary>
        /// Gets the definitions of all of the parts found in the catalog.
        /// </summary>
        public override System.Linq.IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                // Reading parts after disposal throws ObjectDisposedException rather than touching
                // the released catalog.
                ThrowIfDisposed();

                return catalog.Parts;
            }
        }

        /// <summary>
        /// Disposes of this ServerCatalog.
        /// </summary>
        /// <param name="disposing">When true, the user is disposing of this object, else the finalizer is running.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The finalizer path and repeat calls skip releasing the catalog. The flag is set
                // only after a successful release.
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
                base.Dispose(disposing);
            }
        }

        /// <summary>
        ///     If this instance is disposed off, throw an ObjectDisposedException
        /// </summary>
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(ServerCatalog).ToString());
            }
        }
    }
}
