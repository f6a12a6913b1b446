/*
 * Builds a composition catalog from the assemblies in the top level of one directory that match a
 * search pattern. Each file becomes an AssemblyCatalog, which is kept in an aggregate only if it
 * exports at least one part and is disposed otherwise. Type-load, bad-image and file-not-found
 * failures are traced as warnings and the file is skipped; other exceptions escape the
 * constructor. Parts delegates to the aggregate until Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;


namespace PRIRORA.UtilsLib
{
  public class StreamTypeServerLayout : ComposablePartCatalog
  {
    private readonly TraceSource traceSource;
    private volatile bool disposed;
    private AggregateCatalog catalog;


    public StreamTypeServerLayout(string directory, string searchPattern = "*.dll", TraceSource traceSource = null)
    {
      this.traceSource = traceSource;
      IEnumerable<string> files;
      try
      {
        // ToArray forces the lazy enumeration here, so directory errors surface inside this try
        // and are wrapped.
        files = Directory.EnumerateFiles(directory, searchPattern, SearchOption.TopDirectoryOnly).ToArray();
      }
      catch (Exception e)
      {
        throw new InvalidOperationException("Failed to create new " + typeof (StreamTypeServerLayout), e);
      }
      this.catalog = new AggregateCatalog();
      foreach (string file in files)
      {
        try
        {
          var assemblyCatalog = new AssemblyCatalog(file);
          try
          {
            if (assemblyCatalog.Parts.ToArray().Length > 0)
            {
              this.catalog.Catalogs.Add(assemblyCatalog);
              // Clearing the local hands ownership to the aggregate, so the finally disposes only
              // catalogs that were not added.
              assemblyCatalog = null;
            }
          }
          finally
          {
            assemblyCatalog?.Dispose();
          }
        }
        catch (ReflectionTypeLoadException ex)
        {
          this.TraceLoadFailure(ex, file);
        }
        catch (BadImageFormatException ex)
        {
          this.TraceLoadFailure(ex, file);
        }
        catch (FileNotFoundException ex)
        {
          this.TraceLoadFailure(ex, file);
        }
      }
    }


    private void TraceLoadFailure(Exception exception, string file)
    {
      // With no trace source, load failures are skipped without any record.
      if (this.traceSource != null)
        this.traceSource.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}", file, exception.Message);
    }


    public override IQueryable<ComposablePartDefinition> Parts
    {
      get
      {
        this.ThrowIfDisposed();
        return this.catalog.Parts;
      }
    }


    protected override void Dispose(bool disposing)
    {
      try
      {
        // The disposed flag makes repeated calls do nothing beyond the base call.
        if (!disposing || this.disposed) return;
        this.catalog.Dispose();
        this.catalog = null;
        this.disposed = true;
      }
      finally
      {
        base.Dispose(disposing);
      }
    }


    [System.Diagnostics.DebuggerStepThrough]
    private void ThrowIfDisposed()
    {
      if (this.disposed)
        throw new ObjectDisposedException(typeof (StreamTypeServerLayout).ToString());
    }
  }
}
