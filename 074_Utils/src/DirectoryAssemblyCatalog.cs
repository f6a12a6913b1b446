/*
 * A MEF catalog over the matching files directly inside one directory. The constructor loads each
 * file as an AssemblyCatalog, keeps those that export at least one part inside a private
 * AggregateCatalog and disposes the rest. Files that fail to load as assemblies are written to the
 * console and skipped. Parts forwards to the aggregate until Dispose releases it, after which it
 * throws ObjectDisposedException.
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
  public class DirectoryAssemblyCatalog : ComposablePartCatalog
  {
    private volatile bool isDisposed;
    private AggregateCatalog aggregateCatalog;

    public DirectoryAssemblyCatalog( string path, string searchPattern = "*.dll" )
    {
      IEnumerable<string> files;
      try
      {
        // ToArray enumerates at once, so a missing or inaccessible directory fails here and is
        // wrapped in InvalidOperationException.
        files = Directory.EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly).ToArray<string>();
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Failed to create new " + typeof (DirectoryAssemblyCatalog).ToString(), ex);
      }
      this.aggregateCatalog = new AggregateCatalog();
      foreach (string file in files)
      {
        try
        {
          // Only ReflectionTypeLoadException and BadImageFormatException are caught; any other
          // failure ends the constructor.
          AssemblyCatalog assemblyCatalog = new AssemblyCatalog(file);
          try
          {
            if (((IEnumerable<ComposablePartDefinition>) assemblyCatalog.Parts).ToArray<ComposablePartDefinition>().Length > 0)
            {
              this.aggregateCatalog.Catalogs.Add((ComposablePartCatalog) assemblyCatalog);
              // Clearing the local hands ownership to the aggregate, so the finally block disposes
              // only catalogs without parts.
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
          DirectoryAssemblyCatalog.ReportLoadException((Exception) ex, file);
        }
        catch (BadImageFormatException ex)
        {
          DirectoryAssemblyCatalog.ReportLoadException((Exception) ex, file);
        }
      }
    }

    private static void ReportLoadException( Exception exception, string file )
    {
      Console.WriteLine("Caught exception loading {0}: {1}", (object) file, (object) exception);
    }

    public override IQueryable<ComposablePartDefinition> Parts
    {
      get
      {
        this.ThrowIfDisposed();
        return this.aggregateCatalog.Parts;
      }
    }

    protected override void Dispose( bool disposing )
    {
      try
      {
        // The flag makes repeated calls skip the release, while the base is still called each
        // time.
        if (!disposing || this.isDisposed)
          return;
        this.aggregateCatalog.Dispose();
        this.aggregateCatalog = null;
        this.isDisposed = true;
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    [DebuggerStepThrough]
    private void ThrowIfDisposed()
    {
      if (this.isDisposed)
        throw new ObjectDisposedException(typeof (DirectoryAssemblyCatalog).ToString());
    }
  }
}
