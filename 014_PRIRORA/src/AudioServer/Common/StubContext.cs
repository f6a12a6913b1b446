/*
 * Provides a master/slave grouping that leaves values untouched and only reports membership
 * changes. Every master added or removed raises MasterChanged; once a batch ends,
 * MasterChangesCompleted is raised on the grouping of the master involved, if that grouping is
 * also a StubContext.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class StubContext : MasterSlaveGenericGrouping
  {
    public StubContext(GenericFunction thisGenericFunction)
      : base(thisGenericFunction, true)
    {
    }

    public event EventHandler MasterChangesCompleted;
    public event EventHandler MasterChanged;

    /// <summary>
    /// For example, adding three masters with moreMasterChangesToFollow true, true, false raises
    /// MasterChanged three times here and the completion event once, on the last master's grouping
    /// with this grouping as sender.
    /// </summary>
    private void OnMasterChanged(GenericFunction sender, bool moreMasterChangesToFollow)
    {
      MasterChanged?.Invoke(this, EventArgs.Empty);

      if (moreMasterChangesToFollow)
      {
        return;
      }

      (sender.GenericGrouping as StubContext)?.MasterChangesCompleted?.Invoke(this, EventArgs.Empty);
    }

    protected override void MasterAdded(GenericFunction newMaster, bool moreMasterChangesToFollow = false)
    {
      OnMasterChanged(newMaster, moreMasterChangesToFollow);
    }

    protected override void MasterRemoved(GenericFunction masterRemoved, bool moreMasterChangesToFollow = false)
    {
      OnMasterChanged(masterRemoved, moreMasterChangesToFollow);
    }

    /// <summary>
    /// Both value hooks hand back the desired or pre-grouping value, so grouping never alters a
    /// displayed or ungrouped value.
    /// </summary>
    protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal,
                                                        ValueEventArgs masterDisplayValWhenGrouped,
                                                        ValueEventArgs desiredDisplayVal,
                                                        bool respectLockout)
    {
      return desiredDisplayVal;
    }

    protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal,
                                                      ValueEventArgs masterDisplayValWhenGrouped,
                                                      ValueEventArgs preGroupingVal)
    {
      return preGroupingVal;
    }
  }
}
