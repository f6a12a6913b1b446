/*
 * Dispose and the finalizer both call the overridable ConnectProject, passing true and false, so
 * subclasses can release resources there.
 */
using System;


namespace PRIRORA.UtilsLib
{
  public abstract class StubInfoServerLayout : IDisposable
  {
    ~StubInfoServerLayout()
    {
      this.ConnectProject(false);
    }


    public void Dispose()
    {
      this.ConnectProject(true);
    }


    protected virtual void ConnectProject(bool disposing)
    {
    }
  }
}
