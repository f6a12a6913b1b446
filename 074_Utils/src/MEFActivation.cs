namespace PRIRORA.UtilsLib
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    #endregion

    /// <summary>
    ///   Provides facilities to create container objects.
    /// </summary>
    public static class ContainerFactory
    {
        /// <summary>
        /// Creates a composition container and composes a settings object with it.
        /// </summary>
        /// <param name="container">
        /// Container to use, or null to create a new one.
        /// </param>
        /// <returns>
        /// Container
        /// </returns>
        public static CompositionContainer Compose(CompositionContainer container = null)
        {
            // With no type given, parts exported as FormAttribute are imported.
            return Compose<FormAttribute>(container);
        }

        /// <summary>
        /// Creates a composition container and composes a settings object for the specified type with it.
        /// </summary>
        /// <typeparam name="T">
        /// Type of the parts to import.
        /// </typeparam>
        /// <param name="container">
        /// Container to use, or null to create a new one.
        /// </param>
        /// <returns>
        /// Container
        /// </returns>
        public static CompositionContainer Compose<T>(CompositionContainer container = null)
        {
            if (container == null)
            {
                container = CreateDefaultContainer();
            }

            // The ImportedSettings instance is not returned or kept, so only the container carries
            // the composition result to the caller.
            container.ComposeParts(new ImportedSettings<T>());

            return container;
        }

        /// <summary>
        /// Creates a composition container that will look for composition parts in the current directory.
        /// </summary>
        /// <returns>Container.</returns>
        public static CompositionContainer CreateDefaultContainer()
        {
            // Both dll and exe files in the working directory are scanned, so paths are relative
            // to the process's current directory, not the application folder.
            var catalogs = new ComposablePartCatalog[]
                {
                    new SafeDirectoryCatalog(".", "*.dll"), 
                    new SafeDirectoryCatalog(".", "*.exe")
                };

            var aggregateCatalog = new AggregateCatalog(catalogs);
            return new CompositionContainer(aggregateCatalog);
        }
    }

    /// <summary>
    /// Base class for classes that are to be imported via MEF.
    /// </summary>
    public abstract class ImportBase : IDisposable
    {
        protected ImportBase()
        {
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ImportBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose method for forcing resource disposal.
        /// </summary>
        public void Dispose()
        {
            // GC.SuppressFinalize is not called here, so the finalizer still runs later with
            // disposing false.
            Dispose(true);
        }

        /// <summary>
        /// Dispose method for forcing resource disposal.
        /// </summary>
        /// <param name="disposing">
        /// Whether method is being called from Dispose or Finalize.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    ///   This class is a base class to use for classes wanting to import their settings via MEF.
    /// </summary>
    /// <typeparam name="T">
    ///   Type we are retreiving instances for
    /// </typeparam>
    public class ImportedSettings<T> : ImportBase, IPartImportsSatisfiedNotification
    {
        /// <summary>
        ///   Imported files.
        /// </summary>
        [ImportMany]
        private IEnumerable<T> items;

        /// <summary>
        /// Initializes a new instance of the ImportedSettings class.
        /// </summary>
        public ImportedSettings()
        {
        }

        /// <summary>
        ///   Gets settings files.
        /// </summary>
        public IEnumerable<T> Items
        {
            get
            {
                // Null until MEF composes this object, and null again after Dispose.
                return items;
            }
        }

        /// <summary>
        /// Called when MEF has imported something.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            ImportsSatisfied();
        }

        /// <summary>
        /// Called when MEF has imported something.
        /// </summary>
        protected virtual void ImportsSatisfied()
        {
        }

        /// <summary>
        /// Dispose method for forcing resource disposal.
        /// </summary>
        /// <param name="disposing">
        /// Whether method is being called from Dispose or Finalize.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Only the reference is dropped; the imported items themselves are not
                    // disposed here.
                    items = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Directory catalog that is resistant to bad assemblies being present.
    /// </summary>
    public class SafeDirectoryCatalog : ComposablePartCatalog
    {
        /// <summary>
        /// Whether we are disposed
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// What we are wrapping up
        /// </summary>
        private AggregateCatalog catalog;

        /// <summary>
        /// Initializes a new instance of the SafeDirectoryCatalog class. 
        /// This catalog can be used to supply parts from a folder of assemblies.
        /// </summary>
        /// <param name="path">
        /// The path to the directory from which to load parts.
        /// </param>
        /// <param name="searchPattern">
        /// The search pattern for path enumeration.
        /// </param>
        public SafeDirectoryCatalog(string path, string searchPattern = "*.dll")
        {
            IEnumerable<string> subDirectories;
            try
            {
                // ToArray forces enumeration inside the try, so a missing or inaccessible
                // directory is reported here as InvalidOperationException rather than later during
                // the loop.
                subDirectories = Directory.EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to create new " + typeof(SafeDirectoryCatalog), e);
            }

            this.catalog = new AggregateCatalog();
            foreach (var subDirectory in subDirectories)
            {
                try
                {
                    // Each file gets its own catalog so one bad assembly is skipped instead of
                    // failing the whole directory.
                    var catalog = new AssemblyCatalog(subDirectory);
                    try
                    {
                        // Reading Parts is what loads the types, so load failures show up here;
                        // assemblies with no parts are left out of the aggregate.
                        if (catalog.Parts.ToArray().Length > 0)
                        {
                            this.catalog.Catalogs.Add(catalog);
                            catalog = null;
                        }
                    }
                    finally
                    {
                        catalog?.Dispose();
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    ReportException(ex, subDirectory);
                }
                catch (BadImageFormatException ex)
                {
                    ReportException(ex, subDirectory);
                }
            }
        }

        /// <summary>
        /// Output exception data to the console
        /// </summary>
        /// <param name="exception">
        /// Exception we are reporting
        /// </param>
        /// <param name="fileName">
        /// File that we had a problem processing
        /// </param>
        private static void ReportException(Exception exception, string fileName)
        {
            Console.WriteLine("Caught exception loading {0}: {1}", fileName, exception);
        }

        /// <summary>
        /// Gets the part definitions contained in the catalog.
        /// </summary>
        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                ThrowIfDisposed();
                return catalog.Parts;
            }
        }

        /// <summary>
        /// Generic main dispose method for cleaning up managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">Whether we are disposing or not</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Repeated or finalizer calls skip the managed cleanup, but the base class is
                // still called through finally.
                if (!disposing || disposed)
                {
                    return;
                }

                catalog.Dispose();
                catalog = null;
                // Parts checks disposed, so after this the catalog field, now null, is never read.
                disposed = true;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Throws an exception if the catalog has been disposed.
        /// </summary>
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(SafeDirectoryCatalog).ToString());
            }
        }
    }
}
