/*
 * Keeps an ActivatorStreamRegistryTree in step with an index source: each AllocatedIndicesChanged
 * event passes the source's current AllocatedIndices to the tracker's UnregisterAndTestStream.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
  public class DatabaseLoaderRegistryTree
  {
    private readonly ActivatorStreamRegistryTree indexTracker;
    private readonly IReportsAllocatedIndices indexSource;
    public DatabaseLoaderRegistryTree(AssignerRegularity regularity, IReportsAllocatedIndices indexSource)
    {
      this.indexTracker = new ActivatorStreamRegistryTree(regularity);
      this.indexSource = indexSource;
      this.indexSource.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
    }

    private void OnAllocatedIndicesChanged(object sender, EventArgs e)
    {
      // AllocatedIndices is read when the event is handled, so the tracker receives the source's
      // state after the change.
      this.indexTracker.UnregisterAndTestStream(indexSource.AllocatedIndices);
    }
  }
}
