using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A MEF catalog containing a collection of assemblies. Only assemblies
    /// that have exports are included.
    /// </summary>
    public class RegistryHelper : ComposablePartCatalog
    {
        /// <summary>
        /// A TraceSource if tracing is selected.
        /// </summary>
        private readonly TraceSource traceSource;

        /// <summary>
        /// True if the container is disposed.
        /// </summary>
        private volatile bool isDisposed;

        /// <summary>
        /// The aggregate catalog. All of the assemblies are arranged in an
        /// AggregateCatalog.
        /// </summary>
        private AggregateCatalog aggregateCatalog;

        /// <summary>
        /// Initializes a new instance of the RegistryHelper class. The catalog
        /// will include all assemblies in the top level of the specified path.
        /// </summary>
        /// <param name="path">An absolute path to a folder containing assemblies.
        /// </param>
        /// <param name="searchPattern">The search pattern to use.</param>
        /// <param name="traceSource">A TraceSource if tracing is required.</param>
        public RegistryHelper(string path, string searchPattern = "*.dll", TraceSource traceSource = null)
        {
            this.traceSource = traceSource;
            string[] files;
            try
            {
                // ToArray lists the whole directory up front, so a missing or inaccessible folder
                // fails here and is wrapped, rather than failing partway through the loop.
                files = Directory.EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to create new " + typeof(RegistryHelper), e);
            }

            // Start with an empty aggregate catalog
            this.aggregateCatalog = new AggregateCatalog();

            // Loop through the files and add the ones that can be loaded
            // and that have exports.
            foreach (var file in files)
            {
                try
                {
                    // Load the assembly.
                    var assemblyCatalog = new AssemblyCatalog(file);
                    try
                    {
                        // Reading Parts forces type loading, so a broken assembly throws inside this
                        // try and is skipped. An assembly with no exports is also left out.
                        if (assemblyCatalog.Parts.ToArray().Length > 0)
                        {
                            // It has exports so add it to our catalog.
                            this.aggregateCatalog.Catalogs.Add(assemblyCatalog);
                            assemblyCatalog = null;
                        }
                    }
                    finally
                    {
                        if (assemblyCatalog != null)
                        {
                            assemblyCatalog.Dispose();
                        }
                    }
                }
                catch (ReflectionTypeLoadException e)
                {
                    // Only load faults are swallowed. Any other exception type escapes and aborts
                    // building the catalog.
                    this.FilesLoaded(e, file);
                }
                catch (BadImageFormatException e)
                {
                    this.FilesLoaded(e, file);
                }
                catch (FileNotFoundException e)
                {
                    this.FilesLoaded(e, file);
                }
            }
        }

        /// <summary>
        /// A common place for unexpected faults on loading assemblies. Will print
        /// a message to the TraceSource if one has been provided.
        /// </summary>
        /// <param name="e">The fault details.</param>
        /// <param name="path">The file that caused the fault.</param>
        private void FilesLoaded(Exception e, string path)
        {
            if (this.traceSource != null)
            {
                // Only the message is traced; the stack and any loader exceptions are not
                // included.
                this.traceSource.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}", path, e.Message);
            }
        }

        /// <summary>
        /// Gets the part definitions of this catalog.
        /// </summary>
        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                this.ThrowIfDisposed();
                return this.aggregateCatalog.Parts;
            }
        }

        /// <summary>
        /// Releases unmanaged resources and optionally releases managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        /// resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The isDisposed check makes repeated Dispose calls harmless. After disposal,
                // Parts throws ObjectDisposedException.
                if (disposing && !this.isDisposed)
                {
                    this.aggregateCatalog.Dispose();
                    this.aggregateCatalog = null;
                    this.isDisposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// Throws an ObjectDisposedException if the object has been disposed.
        /// </summary>
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(typeof(RegistryHelper).ToString());
            }
        }
    }
}
