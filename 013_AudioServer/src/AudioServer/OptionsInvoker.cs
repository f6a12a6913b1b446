namespace AudioServer
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using PRIRORA.AudioServer.Settings;
  using PRIRORA.AudioServer.SystemCapabilities;
  using PRIRORA.NetworkTypes;
  using PRIRORA.UtilsLib;

  /// <summary>
  /// This singleton class provides access to the existing solo channels, and is responsible for allocating and
  /// releasing solo channel indices as the reference count changes from 0 to 1.
  /// </summary>
  internal class OptionsInvoker : Singleton<OptionsInvoker>
  {
    /// <summary>
    /// All the solo channels supported in this product in this mode.
    /// </summary>
    private int availableSoloCount;

    /// <summary>
    /// The next available solo ID, starting with 0, for use when the sortedset 'freeIds' is empty.
    /// </summary>
    private int nextId;

    /// <summary>
    /// The solo input channels that have been released.  The algorithm is to take the first (lowest) index in this
    /// list if the list is not empty, otherwise use nextId to generate a new solo channel index and use that.
    /// </summary>
    private readonly SortedSet<int> freeIds = new SortedSet<int>();

    /// <summary>
    /// The object for synchronization of this class.
    /// </summary>
    private readonly object syncRoot = new object();

    /// <summary>
    /// Initializes a new instance of the <see cref="OptionsInvoker"/> class.
    /// </summary>
    public OptionsInvoker()
    {
      // Register for changes in the wideband sample rate and model setting so that the number of available solo
      // channels can be recomputed.
      Singleton<SystemSampleRate>.Instance.CurrentSampleRateChanged += this.OnCapabilitiesChanged;
      // Both events share one handler, since the cap depends on model and sample rate together.
      Singleton<SystemModel>.Instance.ModelChanged += this.OnCapabilitiesChanged;

      // Recompute the solo channel mappings to reflect the current sample rate and model.
      this.RecomputeAvailableSolos();
    }

    /// <summary>
    /// Called by the code that provides new solo channel input.  Allocates a solo channel index.
    /// </summary>
    /// <returns>
    /// The allocated solo channel index, or null if from the current sample rate and model there are no
    /// available solo channels left.
    /// </returns>
    public int? RebuildClient()
    {
      // Stays null when the cap is reached, which callers must treat as no solo channel available.
      int? result = null;
      lock (this.syncRoot)
      {
        // The cap is checked against the live count, so after a rate or model change lowers it,
        // existing allocations stay and only new requests get null.
        if (this.ShowProject() < this.availableSoloCount)
        {
          // if list of free solo IDs is nonempty then we pick the first (lowest) one
          if (this.freeIds.Count > 0)
          {
            // SortedSet enumerates in ascending order, so First() yields the lowest freed index;
            // it is removed straight after so it cannot be handed out twice.
            result = this.freeIds.First();
            this.freeIds.Remove((int)result);
          }
          else
          {
            // list of free solo ids is empty, generate a new one if we have spare solo channels
            result = this.nextId++;
          }
        }
      }

      // return our solo id or null if there isn't one to return
      return result;
    }

    /// <summary>
    /// Called by classes using this solo channel when they have finished with it.  Frees the solo channel, adding
    /// it to the list of free solo IDs so that it can be allocated once again.
    /// </summary>
    /// <param name="soloIndex">The solo index to be freed.</param>
    public void RemoveMemory(int soloIndex)
    {
      // No check that the index was ever issued; freeing an index at or above nextId still enters
      // the set and lowers the computed count.
      lock (this.syncRoot)
      {
        // if invalid state for freeIds to already contain this index, trace an error (and ignore otherwise)
        if (!this.freeIds.Add(soloIndex))
        {
          // A repeated free is only traced; the set refuses the duplicate, so the allocated count
          // is not lowered twice.
          OptionsEventArgs.nameToken.TraceEvent(TraceEventType.Error, 0, "Attempt to free solo input {0} but it's already free", soloIndex);
        }
      }
    }

    /// <summary>
    /// Gets the count of currently allocated solo channels.
    /// </summary>
    public int ShowProject()
    {
      lock (this.syncRoot)
      {
        // The allocated count is the number of indices ever issued minus those returned; for
        // example nextId 5 with freed {1, 3} gives 3 in use.
        return this.nextId - this.freeIds.Count;
      }
    }

    /// <summary>
    /// Handler for responses to a change in current wideband sample rate or model, which forces us to recalculate the
    /// list of available solo channels.
    /// </summary>
    /// <param name="sender">Notifying object (ignored)</param>
    /// <param name="e">Event args (ignored)</param>
    private void OnCapabilitiesChanged(object sender, EventArgs e)
    {
      // The cap is recomputed before subscribers are notified, so handlers of nextCancel see the
      // new limit.
      this.RecomputeAvailableSolos();
      this.ShowXmlFile();
    }

    /// <summary>
    /// Recomputes all the available solo channels based on the current sample rate and model.
    /// </summary>
    private void RecomputeAvailableSolos()
    {
      // This write is not taken under syncRoot, so RebuildClient may check against the old or the
      // new cap during a change.
      this.availableSoloCount = CalculateAvailableSolos(Singleton<SystemModel>.Instance.CurrentModel, Singleton<SystemSampleRate>.Instance.CurrentSampleRate);
    }

    /// <summary>
    /// Calculates and returns the number of available solo channels for the given model at the given sample rate.
    /// </summary>
    /// <param name="model">The model of the system.</param>
    /// <param name="sampleRate">The current sample rate.</param>
    /// <returns>The number of available solo channels for this system.</returns>
    private static int CalculateAvailableSolos(Model model, SampleRate sampleRate)
    {
      // Live family models get 200 channels whatever the sample rate.
      if (model.IsInLiveFamily())
      {
        return 200;
      }

      // T80 and TE2 allow 320 at Wideband and 192 at Spectral; any other rate falls through to the
      // later checks.
      if (model.TargetsT80() || model.TargetsTE2())
      {
        if (sampleRate == SampleRate.Rate48000)
        {
          return 320;
        }

        if (sampleRate == SampleRate.Rate96000)
        {
          return 192;
        }
      }

      if (model.TargetsT25() || model.TargetsTE1())
      {
        if (sampleRate == SampleRate.Rate48000)
        {
          return 200;
        }

        if (sampleRate == SampleRate.Rate96000)
        {
          return 80;
        }
      }

      // shouldn't be able to reach here
      PriroraAssert.Assert(false);
      // Falls back to 200 when the asserted-unreachable path is hit and the assert does not stop
      // execution.
      return 200;
    }

    /// <summary>
    /// Fires when either the sample rate or model have changed, forcing a recompute of the number of available solo
    /// channels.
    /// </summary>
    public event EventHandler nextCancel;

    /// <summary>
    /// Convenience method for raising <see cref="nextCancel"/>.
    /// </summary>
    protected void ShowXmlFile()
    {
      // Copying the delegate first means a handler removed on another thread between the null
      // check and the call cannot cause a null dereference.
      EventHandler handler = this.nextCancel;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }
  }
}
