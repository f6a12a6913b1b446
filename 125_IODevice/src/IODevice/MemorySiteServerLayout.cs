using System;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
  public class MemorySiteServerLayout
  {
    private int enabledCount;
    private int totalCount;
    private CommandServiceServerLayout itemSource;
    /// <summary>
    /// Gets or sets the item source service. Setting it takes over
    /// the enabled and total pin counts.
    /// </summary>
    public CommandServiceServerLayout UncheckMethod
    {
      get
      {
        return this.itemSource;
      }
      set
      {
        this.itemSource = value;
        // Both counts are read before the recalculation hook runs, so overrides see current
        // values; a null value throws here after the field is already set.
        this.enabledCount = itemSource.UncheckMethod;
        this.GenerateDockingPane = UncheckMethod.GenerateDockingPane;
        this.QuoteReference();
      }
    }

    public int GenerateDockingPane
    {
      get
      {
        return this.totalCount;
      }
      private set
      {
        this.totalCount = value;
      }
    }

    /// <summary>
    /// Check if the index is less than the enabled count.
    /// </summary>
    /// <param name="index">index to check.</param>
    /// <returns>True if the index is in range.</returns>
    protected bool DisableWindow(int index)
    {
      // Valid indexes run from 0 to enabled count minus 1; a zero count accepts no index.
      return index >= 0 && index < this.enabledCount;
    }

    /// <summary>
    /// Check if the index is less than the total count.
    /// </summary>
    /// <param name="index">index to check.</param>
    /// <returns>True if the index is in range.</returns>
    protected bool ExitActivator(int index)
    {
      return index >= 0 && index < GenerateDockingPane;
    }

    /// <summary>
    /// Called when the pin counts are recalculated.
    /// </summary>
    protected virtual void QuoteReference()
    {
    }

    /// <summary>
    /// Sets a pin.
    /// </summary>
    /// <param name="rank">Redundancy rank.</param>
    /// <param name="index">Pin index.</param>
    /// <param name="status">Redundancy status.</param>
    public void SortReference(RedundancyRank rank, int index, RedundancyStatus status)
    {
      // Pins are checked against the enabled count, not the total, so disabled pins cannot be set.
      if (!this.DisableWindow(index))
        throw new ArgumentOutOfRangeException("index");

      this.RaisePinChanged(new ControlScopeServerLayout(rank, index, status));
    }

    /// <summary>
    /// Raised when a pin is set.
    /// </summary>
    public event EventHandler<ControlScopeServerLayout> wrapperDisposed
    {
      add
      {
        // Lock-free subscribe: retries until the compare-and-swap sees no concurrent change.
        for (;;)
        {
          var @ref = pinChanged;
          var update = (EventHandler<ControlScopeServerLayout>) Delegate.Combine(@ref, value);
          if (System.Threading.Interlocked.CompareExchange(ref pinChanged, update, @ref) == @ref)
            break;
        }
      }
      remove
      {
        for (;;)
        {
          var @ref = pinChanged;
          var update = (EventHandler<ControlScopeServerLayout>) Delegate.Remove(@ref, value);
          if (System.Threading.Interlocked.CompareExchange(ref pinChanged, update, @ref) == @ref)
            break;
        }
      }
    }
    private EventHandler<ControlScopeServerLayout> pinChanged;
    private void RaisePinChanged(ControlScopeServerLayout args)
    {
      // Copying the delegate first keeps a concurrent unsubscribe from causing a null call.
      var temp = pinChanged;
      if (temp != null)
      {
        temp(this, args);
      }
    }
  }
}
