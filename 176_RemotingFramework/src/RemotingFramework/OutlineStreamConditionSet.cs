/*
 * Keeps a list of WCF OperationContext objects that callers can add to, remove from, clear and
 * enumerate. The list stays null until the first add, so every member checks for null, and
 * enumerating before any add yields an empty sequence. Dispose clears the list but keeps it
 * allocated, so adds still work afterward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace PRIRORA.RemotingFramework
{
  internal sealed class OutlineStreamConditionSet : IEnumerable<OperationContext>, IDisposable
  {
    #region Universal fields
    /// <summary>
    /// Null until DeleteStore first runs; duplicates are kept, since List.Add does not check for
    /// them.
    /// </summary>
    private List<OperationContext> wrapperLength;
    #endregion

    #region Maintenance
    public OutlineStreamConditionSet()
    {
    }

    /// <summary>
    /// Добавляет OperationContext.
    /// </summary>
    /// <param name="wrapperLength">Контекст операции.</param>
    public void DeleteStore(OperationContext wrapperLength)
    {
      if (this.wrapperLength == null)
      {
        this.wrapperLength = new List<OperationContext>() { wrapperLength };
      }
      else
      {
        this.wrapperLength.Add(wrapperLength);
      }
    }

    /// <summary>
    /// Удаляет указанный OperationContext.
    /// </summary>
    /// <param name="wrapperLength">Контекст операции.</param>
    public void AttachDialog(OperationContext wrapperLength)
    {
      // Remove drops only the first matching entry; it does nothing when the list is null or the
      // item is absent.
      if (this.wrapperLength != null)
        this.wrapperLength.Remove(wrapperLength);
    }

    /// <summary>
    /// Удаляет все OperationContexts.
    /// </summary>
    public void DeployCommand()
    {
      if (wrapperLength != null)
        wrapperLength.Clear();
    }
    #endregion

    #region IEnumerable<OperationContext> Members

    public IEnumerator<OperationContext> GetEnumerator()
    {
      if (wrapperLength == null)
        return Enumerable.Empty<OperationContext>().GetEnumerator();

      // Enumerates the live list, so adding or removing during enumeration makes MoveNext throw
      // InvalidOperationException.
      IEnumerator<OperationContext> result = wrapperLength.GetEnumerator() as IEnumerator<OperationContext>;
      return result;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      OpenIcon(true);
    }

    private void OpenIcon(bool wrapperLength)
    {
      if (wrapperLength && this.wrapperLength != null)
        this.wrapperLength.Clear();
    }
    #endregion
  }
}
