/*
 * Keeps, for one non-slave path, a live record of which ManualSends and USBSends sources are
 * routed into it and which N_1 outputs it is routed to, and pushes the combined result into each
 * source path's routing block. The boolean function stored in the constructor drives InsertMenu,
 * which turns the behaviour on through LoadMethod or off through RemoveAspect. Path in-use changes
 * arrive at FreeMenuItem and can do the same. While the behaviour is on, CheckPath receives route
 * changes from ResourceTree and updates both sets under a lock. RegisterMenuItem then asks every
 * active instance in the static list whether a source reaches an N_1 output through it, so all
 * instances share one outcome per crosspoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class AspectQueue : ProcessingBlock
  {
    private static readonly SeverityTraceSource rootFont = new SeverityTraceSource("AutoMixMinusRemoveBlock", System.Diagnostics.SourceLevels.Information);

    /// <summary>
    /// Every constructed instance is added here; RegisterMenuItem filters it down to active
    /// instances on every call.
    /// </summary>
    private static readonly List<AspectQueue> versionDisposed = new List<AspectQueue>();

    /// <summary>
    /// Source regulars routed into this block, keyed by source regularity; only the ManualSends and
    /// USBSends keys exist, so CheckPath ignores route changes from any other regularity.
    /// </summary>
    private readonly Dictionary<AssignerRegularity, HashSet<int>> currentVariable;

    /// <summary>
    /// N_1 regulars this block is routed to.
    /// </summary>
    private readonly HashSet<int> cancelEnabled;

    /// <summary>
    /// Lock taken by CheckPath, TestAction and SearchPackage around every read or write of the two
    /// sets.
    /// </summary>
    private readonly object activeCategory;

    private readonly ToolbarToken handlerMap;

    /// <summary>
    /// True while the behaviour is on; only LoadMethod and RemoveAspect change it, and other
    /// instances read it through ToggleSelection.
    /// </summary>
    private bool logLength;

    /// <summary>
    /// Routing block of this path, set only for non-slave regularities; SearchPackage and
    /// OpenContext use it to read and make routes to N_1 outputs.
    /// </summary>
    private readonly ReferenceAttribute managerHandle;

    private readonly Path messagePosition;

    public AspectQueue(AssignerRegularity queryHeader, int currentKeywords, AutoSection firstUserData, Path timerMap)
      : base(queryHeader, currentKeywords, firstUserData)
    {
      currentVariable = new Dictionary<AssignerRegularity, HashSet<int>>
        {
          {AssignerRegularity.ManualSends, new HashSet<int>()},
          {AssignerRegularity.USBSends, new HashSet<int>()}
        };
      cancelEnabled = new HashSet<int>();
      activeCategory = new object();
      messagePosition = timerMap;
      // Slave regularities get no routing block, and InsertMenu does nothing for them.
      if(!AssignerRegularityHelper.IsSlaveRegularity(queryHeader))
      {
        managerHandle = timerMap.GetProcessingBlock(Path.ProcessingBlockType.Routing) as ReferenceAttribute;
        PriroraAssert.Assert(managerHandle != null);
      }
      // logLength is still false at this point, so the stored function starts in the off state.
      StoreFunction(handlerMap = new ToolbarToken("AutoMixMinusRemove", queryHeader, currentKeywords, 0, this, logLength));
      versionDisposed.Add(this);
      messagePosition.InUseChanged += FreeMenuItem;
    }

    public void InsertMenu()
    {
      if(!AssignerRegularityHelper.IsSlaveRegularity(Regularity))
      {
        bool flag = handlerMap.CurrentBoolValue.BoolValue;
        // When switched on, the behaviour starts only if the path is in use; when switched off, it
        // stops regardless.
        if(flag)
        {
          if(messagePosition.InUse)
          {
            LoadMethod();
          }
        }
        else
        {
          RemoveAspect();
        }
        rootFont.TraceEvent(ProcessUtil.IsInDevelopmentMode ? System.Diagnostics.TraceEventType.Warning : System.Diagnostics.TraceEventType.Information, 0, "Set {0} {1} Auto Mix Minus Remove to {2}.", Regularity, Regular, flag);
      }
    }

    /// <summary>
    /// A path going out of use while the behaviour is on stops it. A path coming into use while it
    /// is off re-reads the switch through InsertMenu, so a switch turned on while the path was idle
    /// takes effect now.
    /// </summary>
    private void FreeMenuItem(object queryHeader, EventArgs currentKeywords)
    {
      if(logLength)
      {
        if(!messagePosition.InUse)
        {
          RemoveAspect();
          return;
        }
      }
      else if(messagePosition.InUse)
      {
        InsertMenu();
      }
    }

    private void CheckPath(object queryHeader, ResourceTree.DockingPaneConverter currentKeywords)
    {
      // Only two kinds of route change matter: one into this block from a tracked source, or one
      // out of it to an N_1 output.
      if(logLength)
      {
        int[] array = null;
        Tuple<AssignerRegularity, int>[] array2 = null;
        lock(activeCategory)
        {
          if(currentKeywords.DestRegularity == Regularity && currentKeywords.DestRegular == Regular)
          {
            // Sources from untracked regularities leave array null, so no crosspoint is updated.
            if(currentVariable.TryGetValue(currentKeywords.SourceRegularity, out var hashSet))
            {
              if(currentKeywords.RouteState)
              {
                hashSet.Add(currentKeywords.SourceRegular);
              }
              else
              {
                hashSet.Remove(currentKeywords.SourceRegular);
              }
              // The N_1 outputs are copied while the lock is held.
              array = cancelEnabled.ToArray();
            }
          }
          else if(currentKeywords.SourceRegularity == Regularity && currentKeywords.SourceRegular == Regular && currentKeywords.DestRegularity == AssignerRegularity.N_1)
          {
            if(currentKeywords.RouteState)
            {
              cancelEnabled.Add(currentKeywords.DestRegular);
            }
            else
            {
              cancelEnabled.Remove(currentKeywords.DestRegular);
            }
            // Every tracked source pair is flattened into tuples; for example, ManualSends 2 and
            // USBSends 5 give two tuples, each rechecked against the changed N_1 output.
            array2 = currentVariable.SelectMany((KeyValuePair<AssignerRegularity, HashSet<int>> pair) => from regular in pair.Value
                                                                                                         select new Tuple<AssignerRegularity, int>(pair.Key, regular)).ToArray();
          }
        }
        // Updates run outside the lock, so this block's lock is not held while RegisterMenuItem
        // calls TestAction on each active block.
        if(array != null)
        {
          foreach(int timerMap in array)
          {
            RegisterMenuItem(currentKeywords.SourceRegularity, currentKeywords.SourceRegular, timerMap);
          }
        }
        if(array2 != null)
        {
          Tuple<AssignerRegularity, int>[] array3 = array2;
          foreach(Tuple<AssignerRegularity, int> tuple in array3)
          {
            RegisterMenuItem(tuple.Item1, tuple.Item2, currentKeywords.DestRegular);
          }
        }
      }
    }

    /// <summary>
    /// Returns true only when the block is active, the source is in the tracked set and the N_1
    /// output is in cancelEnabled. For example, with ManualSends 3 routed in and N_1 4 routed out,
    /// (ManualSends, 3, 4) is true but (USBSends, 3, 4) is false.
    /// </summary>
    public bool TestAction(AssignerRegularity queryHeader, int currentKeywords, int firstUserData)
    {
      bool result = false;
      if(logLength)
      {
        lock(activeCategory)
        {
          if(currentVariable.TryGetValue(queryHeader, out var hashSet) && hashSet.Contains(currentKeywords) && cancelEnabled.Contains(firstUserData))
          {
            result = true;
          }
        }
      }
      return result;
    }

    public bool ToggleSelection()
    {
      return logLength;
    }

    /// <summary>
    /// Null arguments widen the update. With no N_1 regular, every N_1 regular is used; with no
    /// source, every regular of this block's tracked regularities is used. A call with no arguments
    /// updates each ManualSends and USBSends path for every N_1 output.
    /// </summary>
    private void RegisterMenuItem(AssignerRegularity? queryHeader = null, int? currentKeywords = null, int? firstUserData = null)
    {
      // A source regularity without a regular, or a regular without a regularity, is rejected.
      PriroraAssert.Assert(queryHeader.HasValue == currentKeywords.HasValue);
      // Active instances are captured once, so every crosspoint in this pass is judged against the
      // same set.
      AspectQueue[] array = versionDisposed.Where((AspectQueue block) => block.ToggleSelection()).ToArray();
      IEnumerable<int> enumerable = firstUserData.HasValue ? new int[1]
        {
          firstUserData.Value
        } : AssignerRegularityHelper.AllRegulars(AssignerRegularity.N_1);
      AssignerRegularity[] array2 = queryHeader.HasValue ? new AssignerRegularity[1]
        {
          queryHeader.Value
        } : currentVariable.Keys.ToArray();
      for(int i = 0; i < array2.Length; i++)
      {
        AssignerRegularity queryHeader2 = array2[i];
        foreach(int current in currentKeywords.HasValue ? new int[1]
          {
            currentKeywords.Value
          } : AssignerRegularityHelper.AllRegulars(queryHeader2))
        {
          Path path = ProcessStack.SelectQueue.FindPath(queryHeader2, current);
          // A missing path or routing block is logged and skipped, so the remaining sources are
          // still updated.
          if(path == null)
          {
            rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateMixMinusRemove Failed to find Path for {0} {1}.", queryHeader2, current);
            continue;
          }
          ReferenceAttribute processingBlock = path.GetProcessingBlock(Path.ProcessingBlockType.Routing) as ReferenceAttribute;
          if(processingBlock == null)
          {
            rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateMixMinusRemove Failed to find routing block for {0} {1}.", queryHeader2, current);
            continue;
          }
          foreach(int item in enumerable)
          {
            // The result counts every active instance, so when one block switches off, crosspoints
            // that another block still covers stay set.
            bool flag = array.Any((AspectQueue sourceRegularity) => sourceRegularity.TestAction(queryHeader2, current, item));
            // A match passes false and true; otherwise both values are null.
            processingBlock.ExitAddin(AssignerRegularity.N_1, item, flag ? new bool?(false) : ((bool?)null), flag ? new bool?(true) : ((bool?)null));
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds both sets from the current crosspoints and discards whatever was stored; only
    /// in-use source paths are checked.
    /// </summary>
    private void SearchPackage()
    {
      lock(activeCategory)
      {
        foreach(KeyValuePair<AssignerRegularity, HashSet<int>> item in currentVariable)
        {
          AssignerRegularity key = item.Key;
          HashSet<int> value = item.Value;
          value.Clear();
          IEnumerable<int> enumerable = AssignerRegularityHelper.AllRegulars(key);
          foreach(int item2 in enumerable)
          {
            Path path = ProcessStack.SelectQueue.FindPath(key, item2);
            if(path == null)
            {
              rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetStoredCrosspoints failed to find Path for {0} {1}.", key, item2);
            }
            else if(path.InUse)
            {
              ReferenceAttribute processingBlock = path.GetProcessingBlock(Path.ProcessingBlockType.Routing) as ReferenceAttribute;
              if(processingBlock == null)
              {
                rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetStoredCrosspoints failed to find Routing Block for {0} {1}.", key, item2);
              }
              else
              {
                // A null result means the crosspoint from the source to this block was not found
                // and is logged; only a true value adds the source.
                bool? num = processingBlock.ReduceToolbar(Regularity, Regular);
                if(!num.HasValue)
                {
                  rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetStoredCrosspoints failed to find crosspoint from {0} {1} to {2} {3}.", key, item2, Regularity, Regular);
                }
                else if(num.Value)
                {
                  value.Add(item2);
                }
              }
            }
          }
        }
        // Without a routing block, cancelEnabled stays empty, so TestAction can never return true
        // for this instance.
        cancelEnabled.Clear();
        if(managerHandle != null)
        {
          IEnumerable<int> enumerable = AssignerRegularityHelper.AllRegulars(AssignerRegularity.N_1);
          foreach(int item3 in enumerable)
          {
            bool? num2 = managerHandle.ReduceToolbar(AssignerRegularity.N_1, item3);
            if(!num2.HasValue)
            {
              rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetStoredCrosspoints failed to find crosspoint from {0} {1} to N-1 {2}.", Regularity, Regular, item3);
            }
            else if(num2.Value)
            {
              cancelEnabled.Add(item3);
            }
          }
          return;
        }
      }
    }

    /// <summary>
    /// Makes a route from this block to every in-use N_1 path; failures are logged and do not stop
    /// the loop.
    /// </summary>
    private void OpenContext()
    {
      PriroraAssert.Assert(managerHandle != null);
      IEnumerable<int> enumerable = AssignerRegularityHelper.AllRegulars(AssignerRegularity.N_1);
      foreach(int item in enumerable)
      {
        Path path = ProcessStack.SelectQueue.FindPath(AssignerRegularity.N_1, item);
        if(path == null)
        {
          rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find path for Mix Minus {0}.", item);
        }
        else if(path.InUse && !managerHandle.AddOutline(AssignerRegularity.N_1, item, true))
        {
          rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to make route from {0} {1} to Mix Minus {2}.", Regularity, Regular, item);
        }
      }
    }

    /// <summary>
    /// Turns the behaviour on once; repeated calls do nothing while it is already active.
    /// </summary>
    private void LoadMethod()
    {
      PriroraAssert.Assert(!AssignerRegularityHelper.IsSlaveRegularity(Regularity));
      if(!logLength)
      {
        // The flag must be true before RegisterMenuItem runs, because it only counts instances
        // whose ToggleSelection is true, and before route events reach CheckPath, which otherwise
        // ignores them.
        logLength = true;
        OpenContext();
        ResourceTree.captionInstance += CheckPath;
        // Runs after OpenContext, so the routes just made are read back into cancelEnabled.
        SearchPackage();
        RegisterMenuItem();
      }
    }

    private void RemoveAspect()
    {
      PriroraAssert.Assert(!AssignerRegularityHelper.IsSlaveRegularity(Regularity));
      if(logLength)
      {
        // The flag is cleared first, so the full RegisterMenuItem pass below no longer counts this
        // instance, while crosspoints other active instances cover stay set.
        logLength = false;
        ResourceTree.captionInstance -= CheckPath;
        RegisterMenuItem();
      }
    }
  }
}
