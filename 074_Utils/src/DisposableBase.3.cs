/*
 * Subclasses override Dispose(bool); Dispose passes true without suppressing finalization, so the
 * finalizer later calls it with false.
 */
using System;

namespace PRIRORA.UtilsLib
{
  public abstract class DisposableBase : IDisposable
  {
    protected DisposableBase()
    {
    }

    ~DisposableBase() => this.Dispose(false);

    public void Dispose()
    {
      this.Dispose(true);
    }

    protected virtual void Dispose( bool disposing )
    {
    }
  }
}
