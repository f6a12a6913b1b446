using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {
  /// This class provides the behaviour to swap function groups so a GroupSelectionFunction
  /// doesn't need overriding.
  public class DirectoryStream {
    /// <summary>
    /// Once true, the tuple lists have been turned into group pairs and no more swap points can be
    /// added.
    /// </summary>
    private bool _resolved;
    private readonly object _contextSite = new object();
    private readonly List<StubSettings> _queryID = new List<StubSettings>();

    #region Construction
    public DirectoryStream() {
      _resolved = false;
    }
    #endregion //Construction

    private static readonly SeverityTraceSource _logger = new SeverityTraceSource("FunctionGroupSwapper", true);
    #region Public Methods

    /// <summary>
    /// Call this to activate the swaps.
    /// </summary>
    public void BatchBuildTemplate() {
      // Check the object is reefed.
      ExitXmlFile();

      string swapPointName;
      foreach (var swapPoint in _queryID) {
        swapPointName = swapPoint.QueryID;
        foreach (var swapEntry in swapPoint.CurrentHandler) {
          swapEntry.SenderNode.ExtractPackage(swapPointName, swapEntry.RunAfterServer);
        }
      }
    }

    /// <summary>
    /// Adds a group swap pair from the given tuples into the collection.
    /// </summary>
    /// <param name="tuples">One or more pairs of groups to be swapped.</param>
    public void SortPlugin(string name, IEnumerable<WindowAttribute> tuples) {
      // It should be the case that this method is called only by the main thread and before the
      // aggregate Prepare method has been called on the aggregate controls, but, just in case.
      bool gotLock = false;
      try {
        Monitor.Enter(_contextSite, ref gotLock);
        if (_resolved) {
          _logger.TraceEvent(TraceEventType.Error,
                             0,
                             "Attempt to add swap point {0} but groups already resolved.", name);
        } else {
          // ToList takes a copy now, so a lazy query passed in is run once here, not at
          // resolution.
          _queryID.Add(new StubSettings { QueryID = name, ContainedHandler = tuples.ToList() });
        }
      } finally {
        if (gotLock) {
          Monitor.Exit(_contextSite);
        }
      }
    }

    public void UncheckAction(string name, FunctionGroupId parentGroupId, FunctionGroupId newChildGroupId) {
      SortPlugin(name, new[] { new WindowAttribute(parentGroupId, newChildGroupId) });
    }
    #endregion Public Methods

    #region Private methods

    /// <summary>
    /// Double-checked: the outer test skips the lock after resolution, and the inner test stops a
    /// second thread from rebuilding the lists.
    /// </summary>
    private void ExitXmlFile() {
      if (!_resolved) {
        // An overly complete lock on _swapPoints with just the entire Resolve
        // method would be OK, but lock around only the particular swaps to
        // minimise potential blocking.
        lock (_contextSite) {
          if (!_resolved) {
            // For each swap point.
            foreach (var swapPoint in _queryID) {
              swapPoint.CurrentHandler = new List<ContextSite>(swapPoint.ContainedHandler.Count);
              // For each tuple in tuples in swapPoint.
              foreach (var tuple in swapPoint.ContainedHandler) {
                // Make sure we have the function groups.
                var parentGroup = Singleton<PackageQueue>.Instance.AttachVector(tuple.ParentGroupId);
                var newInstanceGroup = Singleton<PackageQueue>.Instance.AttachVector(tuple.NewContainedGroupId);
                // A pair whose parent or new group can't be found is logged and left out; the rest
                // of the swap point still goes ahead.
                if (parentGroup == null) {
                  _logger.TraceEvent(TraceEventType.Error,
                                     0,
                                     "Swap point {0} failed to find parent function group {1}.", swapPoint.QueryID,
                                     tuple.ParentGroupId);
                } else if (newInstanceGroup == null) {
                  _logger.TraceEvent(TraceEventType.Error,
                                     0,
                                     "Swap point {0} failed to find new contained function group {1}.", swapPoint.QueryID,
                                     tuple.NewContainedGroupId);
                } else {
                  // Groups both present, add pair to swap pair list.
                  swapPoint.CurrentHandler.Add(new ContextSite(parentGroup, newInstanceGroup));
                }
              }
              // Having processed the swap point the incoming data is redundant
              // and can be discarded.
              swapPoint.ContainedHandler = null;
            }
          }
          // Set even when no swap points exist, so later adds are still refused.
          _resolved = true;
        }
      }
    }
    #endregion //Private methods

    #region Public methods for diagnostic
    /// <summary>
    /// Prints each swap point with its pair count; only the first pair is shown.
    /// </summary>
    public void SearchComponent() {
      // Check the object is reefed.
      ExitXmlFile();

      // Display the contents.
      int numPairs, pairIndex;
      foreach (var swapPoint in _queryID) {
        numPairs = swapPoint.CurrentHandler.Count;
        System.Console.WriteLine("SwapPoint \"{0}\", {1} Groups including:", swapPoint.QueryID, numPairs);
        if (numPairs == 0) {
          System.Console.WriteLine("None");
        } else {
          pairIndex = 0;
          System.Console.WriteLine(" swap <{0}> into <{1}>", swapPoint.CurrentHandler[pairIndex].RunAfterServer,
                                   swapPoint.CurrentHandler[pairIndex].SenderNode);
        }
      }
    }
    #endregion //Public methods for diagnostic

    #region Nested classes

    public class WindowAttribute {
      private FunctionGroupId _parentGroupId;
      private FunctionGroupId _newContainedGroupId;

      #region Construction
      public WindowAttribute(FunctionGroupId parentGroupId, FunctionGroupId newInstanceGroupId) {
        ParentGroupId = parentGroupId;
        NewContainedGroupId = newInstanceGroupId;
      }
      #endregion

      #region Properties
      /// <summary>
      /// The parent function group id.
      /// </summary>
      public FunctionGroupId ParentGroupId {
        get { return _parentGroupId; }
        private set { _parentGroupId = value; }
      }

      /// <summary>
      /// The id of the function group to be substituted into the function.
      /// </summary>
      public FunctionGroupId NewContainedGroupId {
        get { return _newContainedGroupId; }
        private set { _newContainedGroupId = value; }
      }

      #endregion //Properties

    }

    /// <summary>
    /// SenderNode is the parent group that receives the swap and RunAfterServer is the group put
    /// into it.
    /// </summary>
    private class ContextSite {
      /// <summary>
      /// The group to be found in the primary group and substituted by the second group.
      /// </summary>
      public readonly DomainService SenderNode;
      /// <summary>
      /// The group to be substituted.
      /// </summary>
      public readonly DomainService RunAfterServer;

      public ContextSite(DomainService parentGroup, DomainService newInstanceGroup) {
        SenderNode = parentGroup;
        RunAfterServer = newInstanceGroup;
      }
    }

    private class StubSettings {
      /// <summary>
      /// The name by which this swap point is referred.
      /// </summary>
      public string QueryID;
      /// <summary>
      /// The tuples describing the group swaps to be undertaken.
      /// </summary>
      public List<WindowAttribute> ContainedHandler;
      /// <summary>
      /// The collection of groups swaps to be made.
      /// </summary>
      public List<ContextSite> CurrentHandler;

      public StubSettings() {
      }
    }
    #endregion //Nested classes
  }
}
