/*
 * Provides a MEF catalog over one directory that tolerates assemblies that fail to load. The
 * constructor lists matching files in the top directory only, wraps each in an AssemblyCatalog,
 * and keeps it in an inner AggregateCatalog only if it exposes at least one part. Load failures of
 * three known kinds are traced as warnings and the file is skipped. Parts delegates to the inner
 * catalog and throws once the catalog is disposed, and Dispose releases the inner catalog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib.Platform.Composition
{
   public class SafeDirectoryCatalog
      : ComposablePartCatalog
   {
      #region Constructors

      public SafeDirectoryCatalog(
         string           directory,
         string           searchPattern = @"*.dll",
         TraceSource      traceSource   = null)
      {
         this.traceSource = traceSource;

         IEnumerable<string> safeFileNames;

         try
         {
            // ToArray forces the enumeration here, so directory errors surface inside this try
            // rather than later in the loop.
            safeFileNames = Directory.EnumerateFiles(directory, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
         }
         catch (Exception e)
         {
            // Any failure, including a null or invalid directory or pattern, becomes an
            // InvalidOperationException with the original as its inner exception.
            throw new InvalidOperationException($"Failed to create new {typeof(SafeDirectoryCatalog)}", e);
         }

         aggregateCatalog = new AggregateCatalog();

         foreach (var fileName in safeFileNames)
         {
            TrySafe(
               () =>
               {
                  // Loading the file or reading its types can throw; TrySafe swallows the three
                  // exception types it handles, and any other exception escapes the constructor.
                  var c = new AssemblyCatalog(fileName);

                  try
                  {
                     // Reading Parts reflects over the assembly's types, which is where a
                     // ReflectionTypeLoadException can arise; an assembly with no parts is
                     // dropped.
                     if (c.Parts.ToArray().Length > 0)
                     {
                        aggregateCatalog.Catalogs.Add(c);
                        // Clearing c hands ownership to the aggregate, so the finally block
                        // disposes only catalogs that were not added, including one whose Parts
                        // threw.
                        c = null;
                     }
                  }
                  finally
                  {
                     c?.Dispose();
                  }
               },
               fileName);
         }
      }

      #endregion

      #region Public Properties

      public override IQueryable<ComposablePartDefinition> Parts
      {
         get
         {
            VerifyState();
            return aggregateCatalog.Parts;
         }
      }

      #endregion

      #region Protected Methods

      protected override void Dispose(bool disposing)
      {
         try
         {
            // The isDisposed flag makes repeated Dispose calls release the inner catalog only
            // once, while the finally block still runs base.Dispose on every call.
            if ((disposing) && (!isDisposed))
            {
               aggregateCatalog.Dispose();
               aggregateCatalog = null;
               isDisposed       = true;
            }
         }
         finally
         {
            base.Dispose(disposing);
         }
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// For example, a native .dll that matches *.dll typically throws BadImageFormatException,
      /// which is logged and skipped.
      /// </summary>
      private void TrySafe(
         Action risky,
         string assemblyFileName)
      {
         try
         {
            risky();
         }
         catch (ReflectionTypeLoadException e)
         {
            // Because e is statically a ReflectionTypeLoadException, overload resolution picks the
            // TraceWarning overload that also lists the loader exceptions.
            TraceWarning(e, assemblyFileName);
         }
         catch (BadImageFormatException e)
         {
            TraceWarning(e, assemblyFileName);
         }
         catch (FileNotFoundException e)
         {
            TraceWarning(e, assemblyFileName);
         }
      }

      private void TraceWarning(
         Exception exception,
         string           assemblyFileName)
      {
         traceSource?.TraceEvent(TraceEventType.Warning, 0, $"Caught exception loading {assemblyFileName}: {exception.Message}");
      }

      /// <summary>
      /// Traces the summary message, then one indented line per loader exception message.
      /// </summary>
      private void TraceWarning(
         ReflectionTypeLoadException exception,
         string                      assemblyFileName)
      {
         traceSource?.TraceEvent(TraceEventType.Warning, 0, $"Caught exception loading {assemblyFileName}: {exception.Message}");
         traceSource?.TraceEvent(TraceEventType.Warning, 0, "Loader exceptions are:");

         var loaderExceptions = exception.LoaderExceptions;

         foreach (var loaderException in loaderExceptions)
         {
            traceSource?.TraceEvent(TraceEventType.Warning, 0, $"    {loaderException.Message}");
         }
      }

      [DebuggerStepThrough]
      private void VerifyState()
      {
         if (isDisposed)
         {
            throw new ObjectDisposedException(typeof(SafeDirectoryCatalog).ToString());
         }
      }

      #endregion

      #region Private Data Members

      private readonly TraceSource      traceSource;
      private volatile bool     isDisposed;
      private AggregateCatalog  aggregateCatalog;

      #endregion
   }
}
