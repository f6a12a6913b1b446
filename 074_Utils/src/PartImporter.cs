/*
 * A MEF part whose ImportMany field receives every export of T during composition; subclasses
 * override ImportsSatisfied to act once it is filled, and Dispose drops the reference.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
  public class PartImporter<T> : DisposableBase, IPartImportsSatisfiedNotification
  {
    [ImportMany]
    private IEnumerable<T> imports;

    public PartImporter()
    {
    }

    public IEnumerable<T> Imports => this.imports;

    void IPartImportsSatisfiedNotification.OnImportsSatisfied() => this.ImportsSatisfied();

    protected virtual void ImportsSatisfied()
    {
    }

    protected override void Dispose( bool disposing )
    {
      try
      {
        if (disposing)
          this.imports = null;
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
