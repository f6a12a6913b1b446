/*
 * MEF catalog built from the assemblies that match a pattern in the top level of one directory.
 * The constructor loads each file into an AssemblyCatalog, keeps only catalogs that export at
 * least one part inside an inner AggregateCatalog, and logs and skips files that fail to load.
 * Parts forwards to that aggregate until disposal, after which it throws ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class TextFileTree : ComposablePartCatalog
    {
        public TextFileTree(string path, string searchPattern = "*.dll", TraceSource trace = null)
        {
            this.trace = trace;
            string[] files;
            try
            {
                // ToArray materialises the listing here, so a missing or inaccessible directory
                // fails inside this try and is wrapped as InvalidOperationException.
                files = Directory.EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to create new " + typeof(TextFileTree), ex);
            }
            this.aggregate = new AggregateCatalog();
            foreach (var file in files)
            {
                // Only ReflectionTypeLoadException, BadImageFormatException and
                // FileNotFoundException are caught, for example for a native DLL in the directory;
                // any other exception escapes the constructor.
                try
                {
                    // ReSharper disable once UseObjectOrCollectionInitializer
                    var catalog = new AssemblyCatalog(file);
                    try
                    {
                        // Enumerating Parts forces the assembly's types to load, so type-load
                        // errors surface inside the surrounding try.
                        if (catalog.Parts.ToArray().Length != 0)
                        {
                            this.aggregate.Catalogs.Add(catalog);
                            // Clearing the local hands ownership to the aggregate, so the finally
                            // block disposes only catalogs with no parts.
                            catalog = null;
                        }
                    }
                    finally
                    {
                        catalog?.Dispose();
                    }
                }
                catch (System.Reflection.ReflectionTypeLoadException exception)
                {
                    LogLoadFailure(exception, file);
                }
                catch (BadImageFormatException exception)
                {
                    LogLoadFailure(exception, file);
                }
                catch (FileNotFoundException exception)
                {
                    LogLoadFailure(exception, file);
                }
            }
        }

        private void LogLoadFailure(Exception exception, string file)
        {
            if (this.trace != null)
                this.trace.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}", file, exception.Message);
        }

        public override IQueryable<ComposablePartDefinition> Parts { get { ThrowIfDisposed(); return aggregate.Parts; } }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Disposal runs at most once and only on the explicit path; it disposes the
                // aggregate that holds the kept catalogs.
                if (!disposing || disposed)
                    return;
                aggregate.Dispose();
                aggregate = null;
                disposed = true;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // ReSharper disable once RedundantDefaultMemberInitializer
        private volatile bool disposed = false;

        [System.Diagnostics.DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(TextFileTree).ToString());
            }
        }

        private readonly TraceSource trace;
        private AggregateCatalog aggregate;
    }
}
