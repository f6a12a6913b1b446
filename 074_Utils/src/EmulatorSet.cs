namespace PRIRORA.UtilsLib {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.ComponentModel.Composition.Hosting;
  using System.ComponentModel.Composition.Primitives;
  using System.Diagnostics;
  using System.Diagnostics.Contracts;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using Debug = System.Diagnostics.Debug;

  /// <summary>
  /// This class presents an importable collection of all assembly catalogs in a directory.
  /// </summary>
  public class EmulatorSet : ComposablePartCatalog {
    #region Readonly fields
    /// <summary>
    /// If set, this will be used to record any messages about bad catalogs.
    /// </summary>
    private readonly TraceSource eventSaver;
    #endregion

    #region Mutable fields
    /// <summary>
    /// This flag indicates whether I have been disposed.
    /// </summary>
    private volatile bool disposed;

    /// <summary>
    /// This is the aggregated catalog that is exposed by the Parts property.
    /// </summary>
    private AggregateCatalog aggregateCatalog;
    #endregion

    #region Constructors and destructors
    /// <summary>
    /// Initializes a new instance of the <see cref="EmulatorSet" /> class.
    /// </summary>
    /// <param name="path">
    /// Contains the path of the directory to search.
    /// </param>
    /// <param name="pattern">
    /// Specifies an optional search pattern for files. The default is "*.dll".
    /// </param>
    /// <param name="debugEvents">
    /// If a TraceSource instance is supplied, it will be used to record messages about
    /// assemblies that could not be loaded.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// Directory enumeration failed.
    /// </exception>
    public EmulatorSet(string path, string pattern = "*.dll", TraceSource debugEvents = null) {
      // Null is allowed here; LogException then returns without output.
      this.eventSaver = debugEvents;
      IEnumerable<string> filenames;
      try {
        // ToArray forces the lazy enumeration now, so a bad path or denied access surfaces inside
        // this try and is wrapped as InvalidOperationException.
        filenames = Directory.EnumerateFiles(
            path, pattern, SearchOption.TopDirectoryOnly).ToArray();
      } catch (Exception e) {
        throw new InvalidOperationException("Failed to create new " + typeof(EmulatorSet), e);
      }
      this.aggregateCatalog = new AggregateCatalog();
      foreach (string file in filenames) {
        try {
          AssemblyCatalog catalog = new AssemblyCatalog(file);
          try {
            // Assemblies that export no parts are skipped, so the aggregate holds only catalogs that
            // contribute something.
            if (catalog.Parts.ToArray().Length == 0) continue;
            this.aggregateCatalog.Catalogs.Add(catalog);
            catalog = null;
          } finally {
            catalog?.Dispose();
          }
        } catch (ReflectionTypeLoadException e) {
          this.LogException(e, file);
        } catch (BadImageFormatException e) {
          this.LogException(e, file);
        } catch (FileNotFoundException e) {
          this.LogException(e, file);
        }
      }
    }
    #endregion

    #region Public properties
    /// <summary>
    /// This implementation reflects the combined parts in the catalogs specified when this
    /// collection object was created.
    /// </summary>
    /// <exception cref="ObjectDisposedException">
    /// If the collection object has been disposed.
    /// </exception>
    public override IQueryable<ComposablePartDefinition> Parts {
      get {
        // Throws ObjectDisposedException after disposal, because aggregateCatalog is null by then
        // and would otherwise raise NullReferenceException.
        this.LogIfReleased();
        return this.aggregateCatalog.Parts;
      }
    }
    #endregion

    #region Virtual and non-public methods
    /// <summary>
    /// Releases resources before the object is reclaimed by garbage collection.
    /// </summary>
    /// <param name="disposing">Specifies whether this is being called from Dispose().</param>
    protected override void Dispose(bool disposing) {
      try {
        // Finalizer calls and repeated Dispose calls skip the cleanup, but base.Dispose still runs
        // through finally.
        if (!disposing || this.disposed) return;
        this.aggregateCatalog.Dispose();
        this.aggregateCatalog = null;
        // The flag is set last, so if disposing the aggregate throws, the object is not marked as
        // disposed.
        this.disposed = true;
      } finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// This method logs any framework-provided exception information about a bad catalog
    /// and acknowledges it.
    /// </summary>
    /// <param name="e">The exception to analyze.</param>
    /// <param name="filename">The name of a supposedly good assembly.</param>
    private void LogException(Exception e, string filename) {
      // The exception is swallowed whether or not it is logged; the file is simply left out of the
      // catalog.
      if (this.eventSaver == null) return;        // Logging would not be output
      this.eventSaver.TraceEvent(TraceEventType.Warning, 0, "Caught exception loading {0}: {1}",
          new object[] { filename, e.Message });
    }

    [DebuggerStepThrough]
    private void LogIfReleased() {
      if (this.disposed) throw new ObjectDisposedException(typeof(EmulatorSet).ToString());
    }
    #endregion
  }
}
