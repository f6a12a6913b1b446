/*
 * Holds two internal types: an abstract service describer whose two Type properties throw
 * NotSupportedException on every read, and a sealed collection of OperationContext objects. The
 * collection creates its list lazily on the first add, so its other members check for null first
 * and do nothing, or yield an empty sequence, before that add. Dispose clears the list.
 */
namespace PRIRORA.RemotingFramework
{
  using System;
  using System.Collections.Generic;

  using PRIRORA.RemotingFramework;
  using System.Linq;
  using System.ServiceModel;

  internal abstract class XmlFileAttributeMemoryResolver : IDescribesService
  {
    protected XmlFileAttributeMemoryResolver()
    {
    }

    /// <summary>
    /// These getters are not virtual, so every derived instance throws here too.
    /// </summary>
    public Type ServiceType { get { throw new NotSupportedException(); } }
    public Type ServiceContractType { get { throw new NotSupportedException(); } }
  }

  internal sealed class PaneDesignerMemoryResolver : IEnumerable<OperationContext>, IDisposable
  {
    #region "Attributes/Properties"

    /// <summary>
    /// Stays null until the first LoadEditor call.
    /// </summary>
    private List<OperationContext> contexts;

    #endregion

    #region Constructor(s)/Destructor

    public PaneDesignerMemoryResolver()
    {
    }

    #endregion

    #region Methods
    public void LoadEditor(OperationContext context)
    {
      // Duplicates are accepted, so one context can be stored twice.
      if (this.contexts == null)
        this.contexts = new List<OperationContext>() { context };
      else
        this.contexts.Add(context);
    }

    public void CopyResource(OperationContext context)
    {
      // List.Remove drops only the first equal entry and ignores a context that is absent.
      if (this.contexts != null)
        this.contexts.Remove(context);
    }

    public void CheckPath()
    {
      if (this.contexts != null)
        this.contexts.Clear();
    }
    #endregion

    #region IEnumerable<OperationContext> Members

    public IEnumerator<OperationContext> GetEnumerator()
    {
      if (this.contexts == null)
        return Enumerable.Empty<OperationContext>().GetEnumerator();
      else
      {
        // This is a live List enumerator, so adding or removing contexts mid-enumeration makes it
        // throw InvalidOperationException.
        IEnumerator<OperationContext> enumerator = (IEnumerator<OperationContext>)this.contexts.GetEnumerator();
        return enumerator;
      }
    }

    #endregion

    #region System.Collections.IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      this.Dispose(true);
    }

    private void Dispose(bool disposing)
    {
      // The list is emptied but kept, so the instance can still be refilled after Dispose.
      if (disposing)
        if (this.contexts != null)
          this.contexts.Clear();

    }

    #endregion
  }
}
