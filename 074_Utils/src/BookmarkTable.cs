namespace PRIRORA.UtilsLib {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;
  using System.Diagnostics.Tracing;
  using System.ComponentModel.Composition;
  using System.ComponentModel.Composition.Hosting;
  using System.ComponentModel.Composition.Primitives;
  using Debug = System.Diagnostics.Debug;
  using Environment = System.Environment;
  using Math = System.Math;

  /// <summary>
  /// This class supplies the main table of an importable collection.
  /// </summary>
  public class BookmarkTable<D>
      : PackageService, IPartImportsSatisfiedNotification {
    #region Non-virtual fields
    /// <summary>
    /// This value is imported by calls to ComposeParts().
    /// </summary>
    [ImportMany]
    private IEnumerable<D> lockPosition;
    #endregion

    #region Non-virtual properties
    /// <summary>Gets the current value of the imported parts.</summary>
    public IEnumerable<D> DeployResource {
      // Returns null until composition has satisfied the imports, and null again after a disposing
      // call to RegisterEmulator.
      get {
        return this.lockPosition;
      }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// This method is called by the importing framework after ComposeParts() is called.
    /// </summary>
    void IPartImportsSatisfiedNotification.OnImportsSatisfied() {
      // MEF calls this once all imports, including the ImportMany collection, have been set, so
      // overrides of DeployProject can read DeployResource.
      this.DeployProject();
    }
    #endregion

    #region Virtual and non-public methods
    protected virtual void DeployProject() {
    }

    /// <summary>
    /// The imported parts are dropped only when e is true; the base call sits in finally so it runs
    /// even if clearing throws.
    /// </summary>
    protected override void RegisterEmulator(bool e) {
      try {
        if (e) {
          this.lockPosition = null;
        }
      } finally {
        base.RegisterEmulator(e);
      }
    }
    #endregion
  }
}
