using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
  /// <summary>
  /// Class that contains the information required for <see cref="MenuToken"/>s to
  /// swap function groups upon selection.  Instances are
  /// initialized with a set of <see cref="OptionsInvoker"/>s, each of which pairs a parent <see cref="FunctionGroupId"/> and a
  /// contained <see cref="FunctionGroupId"/>.  On first use,
  /// this instance then tries to find the actual <see cref="MenuStream"/> objects that they
  /// refer to.  If that succeeds, they are added to the group pairs of the swap point,
  /// otherwise a warning is logged explaining which <see cref="FunctionGroupId"/> could not be resolved.
  /// </summary>
  public class QueueEditor
  {
    /// <summary>
    /// Tracing.
    /// </summary>
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("FunctionGroupSwapper", true);

    /// <summary>
    /// True once swap points have been "resolved" to their final MenuStream objects.
    /// </summary>
    private bool resolved;

    /// <summary>
    /// Lock for thread-safety of the above bool
    /// </summary>
    private readonly object resolveLock = new object();

    /// <summary>
    /// Swap points registered with this instance.
    /// </summary>
    private readonly List<SwapPoint> swapPoints = new List<SwapPoint>();

    /// <summary>
    /// Constructor
    /// </summary>
    public QueueEditor()
    {
      // Groups stay unresolved until the first swap or console listing, so swap points can be
      // registered until then.
      resolved = false;
    }

    /// <summary>
    /// Pairs a parent function group with the function group to be swapped into it.
    /// </summary>
    public class OptionsInvoker
    {
      public OptionsInvoker(FunctionGroupId parentGroupId, FunctionGroupId newContainedGroupId)
      {
        ParentGroupId = parentGroupId;
        NewContainedGroupId = newContainedGroupId;
      }

      /// <summary>
      /// ID of the FunctionGroup that contains a SwapPoint
      /// </summary>
      public FunctionGroupId ParentGroupId { get; private set; }

      /// <summary>
      /// ID of the FunctionGroup that needs to be swapped in.
      /// </summary>
      public FunctionGroupId NewContainedGroupId { get; private set; }
    }

    /// <summary>
    /// Resolved form of an OptionsInvoker, holding the MenuStream objects found for both ids.
    /// </summary>
    private class GroupPair
    {
      public readonly MenuStream ParentGroup;
      public readonly MenuStream NewContainedGroup;

      public GroupPair(MenuStream parentGroup, MenuStream newContainedGroup)
      {
        this.ParentGroup = parentGroup;
        this.NewContainedGroup = newContainedGroup;
      }
    }

    /// <summary>
    /// Mappings is filled on registration and nulled once resolved; Pairs is null until
    /// ResolveGroups has run.
    /// </summary>
    private class SwapPoint
    {
      public string EditorID;
      public List<OptionsInvoker> Mappings;
      public List<GroupPair> Pairs;
    }

    /// <summary>
    /// Swaps the contained function groups into their parent function groups.
    /// </summary>
    public void UnregisterEditor()
    {
      // Resolution happens on the first swap, so every swap point must be registered before the
      // control is first selected.
      ResolveGroups();
      foreach (var swapPoint in swapPoints)
      {
        var id = swapPoint.EditorID;
        foreach (var pair in swapPoint.Pairs)
        {
          // Each pair is swapped in under the swap point's id, in the order the swap points were
          // registered.
          pair.ParentGroup.SelectActivity(id, pair.NewContainedGroup);
        }
      }
    }

    /// <summary>
    /// Register a swap point that specifies the logic this
    /// instance will use to swap function group(s).
    /// </summary>
    /// <param name="editorId">Id of the swap point</param>
    /// <param name="mappings">Parent and contained FunctionGroupIds to swap</param>
    public void InsertPane(string editorId, IEnumerable<OptionsInvoker> mappings)
    {
      // Shares the lock with ResolveGroups so a swap point cannot be added while the list is being
      // resolved.
      lock (resolveLock)
      {
        if (resolved)
        {
          // Points added after resolution are dropped, because ResolveGroups never runs a second
          // time.
          TraceSource.TraceEvent(TraceEventType.Warning, 0, "Attempt to add swap point {0} but groups already resolved.", editorId);
        }
        else
        {
          // The mappings are copied with ToList, so a deferred query is evaluated here, once, at
          // registration.
          swapPoints.Add(new SwapPoint { EditorID = editorId, Mappings = mappings.ToList() });
        }
      }
    }

    /// <summary>
    /// Convenience method that passes a single pair of groups to <see cref="InsertPane"/>.
    /// </summary>
    /// <param name="editorId">Id of the swap point</param>
    /// <param name="parentGroupId">FunctionGroupId of the parent group</param>
    /// <param name="newContainedGroupId">FunctionGroupId of the group to swap in</param>
    public void LoadControl(string editorId, FunctionGroupId parentGroupId, FunctionGroupId newContainedGroupId)
    {
      InsertPane(editorId, new List<OptionsInvoker> { new OptionsInvoker(parentGroupId, newContainedGroupId) });
    }

    /// <summary>
    /// Resolve the FunctionGroupIds contained in the OptionsInvokers to references to the MenuStream objects.
    /// </summary>
    private void ResolveGroups()
    {
      // Fast path without the lock; the check is repeated inside the lock before any work is done.
      if (resolved)
      {
        return;
      }

      lock (resolveLock)
      {
        if (resolved)
        {
          return;
        }

        foreach (SwapPoint s in swapPoints)
        {
          // A mapping whose groups cannot be found is skipped, so Pairs may hold fewer entries
          // than Mappings, or none.
          s.Pairs = new List<GroupPair>(s.Mappings.Count);
          foreach (OptionsInvoker map in s.Mappings)
          {
            MenuStream parentGroup = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(map.ParentGroupId);
            MenuStream newContainedGroup = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(map.NewContainedGroupId);
            // Both lookups run before either result is checked, so a missing parent also skips the
            // contained group.
            if (parentGroup == null)
            {
              TraceSource.TraceEvent(TraceEventType.Warning, 0, "Swap point {0} failed to find parent function group {1}.", s.EditorID, map.ParentGroupId);
              continue;
            }
            if (newContainedGroup == null)
            {
              TraceSource.TraceEvent(TraceEventType.Warning, 0, "Swap point {0} failed to find new contained function group {1}.", s.EditorID, map.NewContainedGroupId);
              continue;
            }
            s.Pairs.Add(new GroupPair(parentGroup, newContainedGroup));
          }
          // The ids are dropped once resolved; after this only Pairs is used.
          s.Mappings = null;
        }
        // Set last, inside the lock, so the unlocked check never sees a partly built Pairs list.
        resolved = true;
      }
    }

    /// <summary>
    /// Writes the swap points of this instance to the console.
    /// </summary>
    public void NavigateSolution()
    {
      ResolveGroups();
      foreach (SwapPoint s in swapPoints)
      {
        // Pairs is always set here, because ResolveGroups has just run.
        int count = s.Pairs.Count;
        Console.WriteLine("SwapPoint \"{0}\", {1} Groups including:", s.EditorID, count);
        if (count == 0)
        {
          Console.WriteLine("None");
        }
        else
        {
          for (int i = 0; i < count; i++)
            Console.WriteLine(" swap <{0}> into <{1}>", s.Pairs[i].NewContainedGroup, s.Pairs[i].ParentGroup);
        }
      }
    }
  }
}
