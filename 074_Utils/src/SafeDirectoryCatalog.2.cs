/*
 * Builds a MEF catalog from the assemblies matching a pattern in one directory, skipping files
 * that cannot be loaded. The constructor wraps each matching file in an AssemblyCatalog, keeps
 * those with at least one part in an inner aggregate catalog and disposes the rest. Parts forwards
 * to that aggregate until Dispose releases it.
 */
#region usings

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     A MEF catalog part that consists of all matching assemblies in a specified directory.
    /// </summary>
    public class SafeDirectoryCatalog : ComposablePartCatalog
    {
        #region Constructors

        public SafeDirectoryCatalog(string directory, string searchPattern = "*.dll")
        {
            IEnumerable<string> files;

            try
            {
                // ToArray forces the enumeration inside the try, so a missing or unreadable
                // directory surfaces as InvalidOperationException carrying the original error;
                // subdirectories are not searched.
                files = Directory.EnumerateFiles(directory, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
            }
            catch (Exception e)

            {
                throw new InvalidOperationException("Failed to create new " + typeof (SafeDirectoryCatalog), e);
            }

            _catalog = new AggregateCatalog();

            foreach (string file in files)
            {
                try
                {
                    var assemblyCatalog =

                        new AssemblyCatalog(file);

                    try
                    {
                        // Enumerating the parts loads the assembly's types, and an assembly with
                        // no parts is not added.
                        if (assemblyCatalog.Parts.ToArray().Length > 0)
                        {
                            _catalog.Catalogs.Add(assemblyCatalog);
                            // Ownership passes to the aggregate; nulling the local keeps the
                            // finally block from disposing the catalog just added.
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
                    // Files whose types fail to load or that are not valid assemblies are reported
                    // on the console and skipped; any other exception leaves the constructor.
                    ReportLoadError(e, file);
                }
                catch (BadImageFormatException e)
                {
                    ReportLoadError(e, file);
                }
            }
        }

        private static void ReportLoadError(Exception exception, string file)
        {
            Console.WriteLine("Caught exception loading {0}: {1}", file, exception);
        }

        #endregion

        #region Fields

        private volatile bool _isDisposed;
        private AggregateCatalog _catalog;

        #endregion

        #region Base class overrides

        /// <summary>
        ///     Gets all the export definitions for the parts within this catalog.
        /// </summary>
        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                // Throws ObjectDisposedException once Dispose(true) has run.
                ThrowIfDisposed();
                return _catalog.Parts;
            }
        }

        #endregion

        #region IDisposable members

        protected override void Dispose(bool disposing)

        {
            try

            {
                // Dispose(false) and repeated calls release nothing, but the base class is called
                // every time.
                if (!disposing || _isDisposed)

                {
                    return;
                }

                _catalog.Dispose();
                _catalog = null;

                _isDisposed = true;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(typeof (SafeDirectoryCatalog).ToString());
            }
        }

        #endregion
    }
}
