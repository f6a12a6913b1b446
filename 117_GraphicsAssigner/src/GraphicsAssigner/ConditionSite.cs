#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using AutoEventAssignerControl = PRIRORA.AssignerLib.AutoEventAssignerControl;
using PRIRORA.RalneRen.PathNumberMapViewer;

#endregion
namespace GraphicsAssigner
{
  /// <summary>
  /// Implements an On Values function that uses a Path Num Map to convert a set of INTs to another set.
  /// </summary>
  public class ConditionSite : AssignerFunction
  {
    #region Fields
    private static SeverityTraceSource traceSource = new SeverityTraceSource("GroupedValuesFunction", true);
    /// <summary>
    /// Keyed by group member regular; the value is its mapped number when active and -1 when not.
    /// </summary>
    private SortedDictionary<int, int> parameterCache;
    private object lockValue;
    /// <summary>
    /// Counts replies still awaited in a batch; the display is sent only when it reaches zero, one
    /// send instead of one per member.
    /// </summary>
    private int currentInstance;
    /// <summary>
    /// Regularity for Path Num Map.
    /// </summary>
    private AssignerRegularity currentOutput;
    #endregion

    #region Event Handlers
    /// <summary>
    /// Handle the Map changed event.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments</param>
    private void UncheckProcess(object sender, AssignerRegularityEventArgs e)
    {
      // Walks every key from lowest to highest, so keys must be contiguous or the indexer throws;
      // only active entries (>= 0) are remapped.
      if (e.Regularity == currentOutput)
      {
        //Remap all of the path number map values.
        for (var i = parameterCache.Keys.Min(); i <= parameterCache.Keys.Max(); i++)
        {
          if (parameterCache[i] >= 0)
          {
            parameterCache[i] = PathNumMapViewer.TheViewer.GetDisplayNumber(currentOutput, i);
          }
        }
        //Send the list of new path number map values to displays immediately.
        SendToDisplays(new IntListValueEventArgs(new SortedSet<int>(parameterCache.Values.Where(AllocatePartition)).ToList()));
      }
    }
    private void AttachMemory(object sender, ValueEventArgs e)
    {
      //Check that this function is configured.
      int index = ((AutoEventAssignerControl)sender).Index;
      // Ignores controls for regulars outside the group.
      if (!parameterCache.Keys.Contains(index))
      {
        return;
      }
      //If not configured with a path number map then regular is the value we have to set.
      int valueToUse = ((AutoEventAssignerControl)sender).Index;
      // Without a map the member's own regular is reported; with one, the mapped number, which may
      // be -1 and then shows as inactive.
      if (currentOutput != AssignerRegularity.Unassigned)
      {
        valueToUse = PathNumMapViewer.TheViewer.GetDisplayNumber(currentOutput, index);
      }
      var ledValueEvent = e as LedValueEventArgs;
      var setActive = false;
      // Any LED state except off, or a non-LED value, decides active versus off; non-LED values
      // count as off.
      if (ledValueEvent != null && ledValueEvent.LedStatus != LedStatus.LedOff)
        setActive = true;
        
      var send = false;
      lock (lockValue)
      {
        if (setActive)
        {
          parameterCache[index] = valueToUse;
        }
        else
        {
          parameterCache[index] = -1;
        }

        // Once the count reaches zero, every later change sends at once.
        if (currentInstance > 0)
        {
          --currentInstance;
          if (currentInstance == 0)
          {
            send = true;
          }
        }
        else
          send = true;
      }
      if (send)
      {
        //Send the list of new path number map values to displays immediately.
        List<int> values;
        lock (lockValue)
        {
          values = new SortedSet<int>(parameterCache.Values.Where(RemoveStub)).ToList();
        }
        SendToDisplays( new IntListValueEventArgs(values));
      }
    }
    /// <summary>
    /// Handle the Input event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void Input(ValueEventArgs e)
    {
      // Function does not receive input.
    }

    private static bool AllocatePartition(int i) { return i >= 0; }
    private static bool RemoveStub(int i) { return (i >= 0); }

    #region Nested type: ProcessQueue
    private sealed class ProcessQueue
    {
      public AssignerRegularity regularity;
      public int regular;
      public string functionName;
      public ConditionSite owner;

      /// <summary>
      /// Adds one cache entry and one helper per regular in the group's range. Add throws on a
      /// duplicate key, which ends the loop early.
      /// </summary>
      public void BatchBuildTemplate()
      {
        try
        {
          // Paired with ShowDevice in finally so it is always called again even when assignment
          // throws.
          CommandTableAspectToken.UncheckRegistry("GroupedValuesFunction");

          //Create instance to watch for selection changes to all possible members of the group.
          for (var i = regularity.Min(); i <= regularity.Max(); i++)
          {
            owner.parameterCache.Add(i, -1);

            // A GUID keeps each helper name distinct across members and instances.
            var helperCreated = new StringBuilder("GroupedValueHelperCtl_").Append(Guid.NewGuid()).ToString();
            var helperCtrl = new AutoEventAssignerControl(helperCreated, AssignerRegularity.Formats, 0, i);
            helperCtrl.DisplayChanged += owner.AttachMemory;
            Assigner.TheAssigner.AssignByName(helperCtrl, functionName, regularity, i, regular, AssignerFunctionLocation.Engine);
          }
        }
        catch (Exception ex)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", ex);
          // The exception is rethrown only when the process is set to end on unhandled exceptions;
          // otherwise it is only logged.
          if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
        }
        finally
        {
          CommandTableAspectToken.ShowDevice();
        }
      }
    }

    #endregion
    #endregion
  }
}
