/*
 * Maintains five levels of item lists, where each level below the root holds the visible children
 * of the first selected item in the level above, plus one enabled flag per level. New root lists
 * arrive through DisposeTemplateAndTestStream and selection changes arrive through
 * IMultiListSelector.RefreshSelections; both rebuild the deeper levels by resetting everything
 * below some level and then filling downward. Depending on ResultsAutoSelectMode, a new root list
 * either rebuilds levels from the current selections or auto-picks one item per level. Auto-picked
 * items are recorded so that the selection events they later raise are ignored. The operations
 * that rebuild levels do so while holding a per-instance lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
  public class PartitionLayoutRegistryTree : ToolboxConverterRegistryTree, IMultiListSelector
  {
    #region Public

    public const int windowEnabledAndcancelInitialized = 5;
    /// <summary>
    /// Index of the root level; ListTreeNodeAndTestStream stores each new root list at this slot.
    /// </summary>
    public const int parentDataAndcancelInitialized = 0;

    /// <summary>
    /// Shared by all instances; each trace call passes the instance's fontList as the event id, so
    /// output from different instances can be told apart.
    /// </summary>
    public static readonly SeverityTraceSource filterHandle =
        new SeverityTraceSource("Routing.ViewModels.QueryResultsTreeViewModel", true);

    #endregion

    #region Fields

    /// <summary>
    /// Static empty collection assigned to a level when it is reset, so every reset level in every
    /// instance refers to this same collection object.
    /// </summary>
    private static readonly ObservableCollection<ToolboxDictionaryRegistryTree> containerCountAndcancelInitialized =
        new ObservableCollection<ToolboxDictionaryRegistryTree>();

    /// <summary>
    /// Next instance id, starting at 1; it is read and incremented under
    /// timerSetAndcancelInitialized so that two instances built on different threads never receive
    /// the same id.
    /// </summary>
    private static int wrapperInstanceAndcancelInitialized = 1;

    /// <summary>
    /// Per-instance id taken from the static counter in the constructor and used as the trace event
    /// id.
    /// </summary>
    private readonly int fontList;

    /// <summary>
    /// Per-instance lock taken by every operation that replaces levels or edits the auto-selected
    /// list; nested calls such as QuoteDiskAndTestStream inside ProcessSolutionAndTestStream lock
    /// it again on the same thread, which Monitor allows.
    /// </summary>
    private readonly object namesID;

    /// <summary>
    /// Built in the constructor with ExtractEditorAndTestStream, which lets it read the current
    /// list of any level by index; RefreshSelections uses it to turn raw list changes into a
    /// disposable change description.
    /// </summary>
    private readonly SelectionConverterRegistryTree<ToolboxDictionaryRegistryTree> dataTokenAndcancelInitialized;

    /// <summary>
    /// The five level lists, indexed 0 (root) to 4; slots are replaced with new collections rather
    /// than edited in place.
    /// </summary>
    private readonly ObservableCollection<ToolboxDictionaryRegistryTree>[] childNodeAndcancelInitialized;
    /// <summary>
    /// Items this class picked during auto-select and still expects to see as selection events;
    /// RefreshSelections ignores and removes such items when they show up.
    /// </summary>
    private readonly System.Collections.Generic.List<ToolboxDictionaryRegistryTree> parentCaptionAndcancelInitialized;

    /// <summary>
    /// One enabled flag per level, all true at construction; EditVectorAndTestStream rewrites these
    /// flags in place.
    /// </summary>
    private readonly ObservableCollection<bool> currentWrapperAndcancelInitialized;

    private static readonly object timerSetAndcancelInitialized = new object();

    /// <summary>
    /// Address of the most recent manual selection; Address.FullyMasked means there is none to
    /// restore.
    /// </summary>
    private Address lastReasonAndcancelInitialized;

    #endregion

    public PartitionLayoutRegistryTree()
    {
      namesID = new object();
      // Enumerable.Range(0, 5) yields five indexes, and each one maps to its own new empty
      // collection, so the levels start out as distinct instances.
      childNodeAndcancelInitialized =
          Enumerable.Range(0, 5).Select(OrderActionAndTestStream).ToArray();
      parentCaptionAndcancelInitialized = new System.Collections.Generic.List<ToolboxDictionaryRegistryTree>();
      currentWrapperAndcancelInitialized =
          new ObservableCollection<bool>(Enumerable.Range(1, 5).Select(PublishToolboxAndTestStream));

      // The lock makes the read and the increment one step across threads, for example the first
      // instance gets id 1 and the next gets 2.
      lock (timerSetAndcancelInitialized)
      {
        fontList = wrapperInstanceAndcancelInitialized++;
      }

      dataTokenAndcancelInitialized =
          new SelectionConverterRegistryTree<ToolboxDictionaryRegistryTree>(4, ExtractEditorAndTestStream);
      // Sets the starting auto-select mode, which ListTreeNodeAndTestStream checks whenever a new
      // root list arrives.
      ResultsAutoSelectMode = ClientResolverRegistryTree.cancelInitialized;
    }

    public ObservableCollection<bool> LevelEnabledStates
    {
      get
      {
        return currentWrapperAndcancelInitialized;
      }
    }

    public ObservableCollection<ToolboxDictionaryRegistryTree> Level1
    {
      get
      {
        return childNodeAndcancelInitialized[0];
      }
      set
      {
        childNodeAndcancelInitialized[(0)] = value;
        // The setter stores the list directly, without taking namesID, and then passes the
        // property name to UncheckReferenceAndTestStream, the same call
        // CloneDirectoryAndTestStream makes.
        UncheckReferenceAndTestStream("Level1");
      }
    }

    public ObservableCollection<ToolboxDictionaryRegistryTree> Level2
    {
      get
      {
        return childNodeAndcancelInitialized[(1)];
      }
      set
      {
        childNodeAndcancelInitialized[(1)] = value;
        UncheckReferenceAndTestStream("Level2");
      }
    }

    public ObservableCollection<ToolboxDictionaryRegistryTree> Level3
    {
      get
      {
        return childNodeAndcancelInitialized[2];
      }
      set
      {
        childNodeAndcancelInitialized[2] = value;
        UncheckReferenceAndTestStream("Level3");
      }
    }

    public ObservableCollection<ToolboxDictionaryRegistryTree> Level4
    {
      get
      {
        return childNodeAndcancelInitialized[3];
      }
      set
      {
        childNodeAndcancelInitialized[(3)] = value;
        UncheckReferenceAndTestStream("Level4");
      }
    }

    public ObservableCollection<ToolboxDictionaryRegistryTree> Level5
    {
      get
      {
        return childNodeAndcancelInitialized[4];
      }
      set
      {
        childNodeAndcancelInitialized[(4)] = value;
        UncheckReferenceAndTestStream("Level5");
      }
    }

    private Address LastManuallySelectedResultAddress
    {
      get
      {
        return lastReasonAndcancelInitialized;
      }
      set
      {
        lastReasonAndcancelInitialized = value;
      }
    }

    #region Menu Item

    /// <summary>
    /// Recomputes the enabled flags: when RangeSelector is not engaged, all five levels are
    /// enabled; when it is engaged, only the level whose list is the same object as
    /// LastSelectedList stays enabled.
    /// </summary>
    private void EditVectorAndTestStream()
    {
      int updateCaptionAndcancelInitialized;
      // Not engaged: every level is enabled and the search below is skipped.
      if (!RangeSelector.IsEngaged)
      {
        for (updateCaptionAndcancelInitialized = 0; updateCaptionAndcancelInitialized < 5; updateCaptionAndcancelInitialized++)
        {
          currentWrapperAndcancelInitialized[updateCaptionAndcancelInitialized] = true;
        }

        return;
      }

      var addItemAndcancelInitialized = default(int?);
      // Compares by reference because levels are replaced with new collections, so only the exact
      // instance last reported by RefreshSelections identifies its level.
      for (var profilAndcancelInitialized = 0; profilAndcancelInitialized < 5; profilAndcancelInitialized++)
      {
        if (ReferenceEquals(childNodeAndcancelInitialized[profilAndcancelInitialized], LastSelectedList))
        {
          addItemAndcancelInitialized = profilAndcancelInitialized;
          break;
        }
      }

      // If no level holds LastSelectedList, for example because that level has since been reset,
      // the flags are left as they were.
      if (addItemAndcancelInitialized.HasValue)
      {
        for (var profilAndcancelInitialized = 0; profilAndcancelInitialized < 5; profilAndcancelInitialized++)
        {
          currentWrapperAndcancelInitialized[profilAndcancelInitialized] = profilAndcancelInitialized == addItemAndcancelInitialized.Value;
        }
      }
    }

    #endregion

    #region ToolboxConverterRegistryTree Members

    /// <summary>
    /// Clears all selections in the root list and rebuilds the deeper levels, then calls
    /// SaveActivityAndTestStream after releasing the lock.
    /// </summary>
    internal override void ProcessSolutionAndTestStream()
    {
      filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Start, fontList,
                        "ClearSelections()");
      try
      {
        ObservableCollection<ToolboxDictionaryRegistryTree> remoteKeyAndcancelInitialized;
        ToolboxDictionaryRegistryTree[] contractNameAndcancelInitialized;
        lock (namesID)
        {
          // The stored address is cleared before the early return, so even a call that finds
          // nothing selected forgets the last manual selection.
          LastManuallySelectedResultAddress = Address.FullyMasked;
          remoteKeyAndcancelInitialized = childNodeAndcancelInitialized[(0)];
          // ToArray takes a snapshot of the selected items so that the deselect loop does not run
          // over the lazy query while IsSelected is being changed.
          contractNameAndcancelInitialized =
              remoteKeyAndcancelInitialized.Where(DisposeSelectionAndTestStream).ToArray();

          if (contractNameAndcancelInitialized.Length == 0)
          {
            // Returning here skips QuoteDiskAndTestStream and SaveActivityAndTestStream; the
            // finally block still writes the stop trace.
            return;
          }

          foreach (var viewModelTypeAndcancelInitialized in contractNameAndcancelInitialized)
          {
            viewModelTypeAndcancelInitialized.IsSelected = false;
          }

          // With nothing selected in the root, the first step fails and all levels below the root
          // are reset.
          QuoteDiskAndTestStream();

          // Pending auto-selections are dropped so that a later event for those items is no longer
          // ignored.
          parentCaptionAndcancelInitialized.Clear();
          RangeSelector.ToggleAssistantAndTestStream();
        }

        SaveActivityAndTestStream();
      }
      finally
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Stop, fontList,
                          "ClearSelections()");
      }
    }

    /// <summary>
    /// Resets every level, including the root, from level 4 down to level 0 under the lock.
    /// </summary>
    internal override void SelectMenuAndTestStream()
    {
      filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Start, fontList,
                        "ResetAll()");
      try
      {
        int profilAndcancelInitialized;
        lock (namesID)
        {
          for (profilAndcancelInitialized = (4); profilAndcancelInitialized >= (0); profilAndcancelInitialized--)
          {
            CheckResourceAndTestStream(profilAndcancelInitialized);
          }
        }
      }
      finally
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Stop, fontList,
                          "ResetAll()");
      }
    }

    #endregion

    internal override void DisposeTemplateAndTestStream(
        ObservableCollection<ObservableCollection<ToolboxDictionaryRegistryTree>> urlList)
    {
      // Only the first inner collection is used; First throws InvalidOperationException if the
      // outer collection is empty.
      ListTreeNodeAndTestStream(urlList.First());
    }

    /// <summary>
    /// Installs a new root list and rebuilds the deeper levels according to ResultsAutoSelectMode,
    /// then marks the auto-picked items as selected after leaving the lock.
    /// </summary>
    private void ListTreeNodeAndTestStream(ObservableCollection<ToolboxDictionaryRegistryTree> urlList)
    {
      filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Start, fontList,
                        "SetRootResults");
      try
      {
        ToolboxDictionaryRegistryTree[] profilAndcancelInitialized;
        lock (namesID)
        {
          // Old auto-selections are discarded before new ones are collected for this root list.
          parentCaptionAndcancelInitialized.Clear();
          RangeSelector.ToggleAssistantAndTestStream();
          CloneDirectoryAndTestStream(parentDataAndcancelInitialized, urlList);

          if (ResultsAutoSelectMode == ClientResolverRegistryTree.parentVersion)
          {
            // ToArray fixes the set of matches before IsSelected is changed on any of them.
            foreach (var captionAndcancelInitialized in ExitDockingPaneAndTestStream().ToArray())
            {
              captionAndcancelInitialized.IsSelected = true;
            }
          }

          if (ResultsAutoSelectMode != ClientResolverRegistryTree.parentData)
          {
            BatchBuildMethodAndTestStream();
          }
          else
          {
            // rebuild lower levels from the selections still in the new root list
            QuoteDiskAndTestStream();
          }

          // Snapshot taken inside the lock so that the loop below, which runs after the lock is
          // released, works on a fixed array.
          profilAndcancelInitialized = parentCaptionAndcancelInitialized.ToArray();
        }

        if (ResultsAutoSelectMode != ClientResolverRegistryTree.parentData)
        {
          filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, fontList,
                            "SetRootResults: Auto-selecting \"{0}\".",
                            profilAndcancelInitialized.DetachBookmark(false, true, " "));
          // These items are still in parentCaptionAndcancelInitialized, so when their selection
          // reaches RefreshSelections it is ignored and the items are removed from that list.
          foreach (var captionAndcancelInitialized in profilAndcancelInitialized)
          {
            captionAndcancelInitialized.IsSelected = true;
          }
        }
      }
      finally
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Stop, fontList,
                          "SetRootResults");
      }
    }

    #region Selection Methods

    /// <summary>
    /// Returns an empty sequence when the root is null or no manual address is stored; otherwise
    /// returns whatever AttachConfig yields for the stored address on the root list.
    /// </summary>
    private System.Collections.Generic.IEnumerable<ToolboxDictionaryRegistryTree> ExitDockingPaneAndTestStream()
    {
      var remoteKeyAndcancelInitialized = childNodeAndcancelInitialized[(0)];
      var contractNameAndcancelInitialized = LastManuallySelectedResultAddress;
      return remoteKeyAndcancelInitialized == null || contractNameAndcancelInitialized.IsFullyMasked
                 ? System.Linq.Enumerable.Empty<ToolboxDictionaryRegistryTree>()
                 : remoteKeyAndcancelInitialized.AttachConfig(contractNameAndcancelInitialized);
    }

    /// <summary>
    /// Fills levels 1 to 4 in turn, each from the list produced by the step before; it stops at the
    /// first step that fails, and that step has already reset the deeper levels.
    /// </summary>
    private void BatchBuildMethodAndTestStream()
    {
      var remoteKeyAndcancelInitialized = childNodeAndcancelInitialized[(0)];
      var contractNameAndcancelInitialized = remoteKeyAndcancelInitialized;
      for (var profilAndcancelInitialized = 1; profilAndcancelInitialized < 5; profilAndcancelInitialized++)
      {
        if (!UncheckTreeNodeAndTestStream(profilAndcancelInitialized,
                                          ref contractNameAndcancelInitialized))
        {
          return;
        }
      }
    }

    /// <summary>
    /// One auto-select step for level urlList. If the helper picks no item from the parent list,
    /// the levels below the parent are reset. If the picked item has no visible children, level
    /// urlList and the levels below it are reset. On success the new list replaces the ref argument so the
    /// next step descends from it.
    /// </summary>
    private bool UncheckTreeNodeAndTestStream(int urlList, ref ObservableCollection<ToolboxDictionaryRegistryTree> cancelInitialized)
    {
      // DisposeTemplate picks the item to auto-select from the parent list, or returns null.
      var parentVersionAndcancelInitialized = cancelInitialized.DisposeTemplate(filterHandle);
      if (parentVersionAndcancelInitialized == null)
      {
        // For example, at level 2 this calls ReduceProcessAndTestStream(1), which resets levels 4,
        // 3 and 2.
        ReduceProcessAndTestStream(urlList - 1);
        return false;
      }

      filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                        fontList,
                        "AutoPopulateList: marking \"{0}\" for auto-select.",
                        parentVersionAndcancelInitialized);
      // The item is recorded before its children are checked, so it is auto-selected even when the
      // descent stops at this level.
      parentCaptionAndcancelInitialized.Add(parentVersionAndcancelInitialized);

      var tokenDataAndcancelInitialized = parentVersionAndcancelInitialized.ChildDomains;
      var nodeAndcancelInitialized =
          tokenDataAndcancelInitialized != null
              ? new ObservableCollection<ToolboxDictionaryRegistryTree>(
                    tokenDataAndcancelInitialized.Where(DisconnectNetworkAndTestStream))
              : null;

      if (nodeAndcancelInitialized == null || nodeAndcancelInitialized.Count == 0)
      {
        ReduceProcessAndTestStream(urlList - 1);
        return false;
      }

      CloneDirectoryAndTestStream(urlList, nodeAndcancelInitialized);
      cancelInitialized = nodeAndcancelInitialized;
      return true;
    }

    /// <summary>
    /// Rebuilds levels 1 to 4 from the current selections: each level is filled with the visible
    /// children of the first selected item in the level above it.
    /// </summary>
    internal override void QuoteDiskAndTestStream()
    {
      filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Start, fontList,
                        "ValidateSelections");
      try
      {
        int profilAndcancelInitialized;
        int iAndcancelInitialized;
        lock (namesID)
        {
          for (profilAndcancelInitialized = (1); profilAndcancelInitialized < (5); profilAndcancelInitialized++)
          {
            iAndcancelInitialized = profilAndcancelInitialized - 1;
            if (QuoteMenuItemAndTestStream(profilAndcancelInitialized, childNodeAndcancelInitialized[iAndcancelInitialized]))
            {
              continue;
            }

            // For example, if level 1 has no selection, the call for level 2 fails and
            // ReduceProcessAndTestStream(1) resets levels 4, 3 and 2.
            ReduceProcessAndTestStream(iAndcancelInitialized);
            break;
          }
        }
      }
      finally
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Stop, fontList,
                          "ValidateSelections");
      }
    }

    /// <summary>
    /// Fills level urlList from the list one level up and returns false when it cannot; it resets
    /// nothing itself, so callers decide what to reset.
    /// </summary>
    private bool QuoteMenuItemAndTestStream(int urlList, System.Collections.Generic.IEnumerable<ToolboxDictionaryRegistryTree> cancelInitialized)
    {
      // There is no level beyond index 4, so a request for index 5 fails without touching
      // anything.
      if (urlList > 4)
      {
        return false;
      }

      var remoteKeyAndcancelInitialized =
          cancelInitialized.Where(EnableStoreAndTestStream).ToArray();

      if (remoteKeyAndcancelInitialized.Length == 0)
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, fontList,
                          "PopulateListFromSelection({0}): no children to populate with.", urlList);
        return false;
      }

      // Only the first selected item is used, so when several items are selected only the children
      // of the first one fill the next level.
      var contractNameAndcancelInitialized = remoteKeyAndcancelInitialized.First();

      var profilAndcancelInitialized = contractNameAndcancelInitialized.ChildDomains;
      var nodeAndcancelInitialized =
          profilAndcancelInitialized != null
              ? new ObservableCollection<ToolboxDictionaryRegistryTree>(
                    profilAndcancelInitialized.Where(HideMemoryAndTestStream))
              : null;

      if (nodeAndcancelInitialized == null || nodeAndcancelInitialized.Count == 0)
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, fontList,
                          "PopulateListFromSelection({0}): no children of selected parent \"{1}\".", urlList,
                          contractNameAndcancelInitialized.Name);
        return false;
      }

      filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, fontList,
                        "PopulateListFromSelection({0}): populating with children of \"{1}\".",
                        urlList,
                        contractNameAndcancelInitialized.Name);

      CloneDirectoryAndTestStream(urlList, nodeAndcancelInitialized);

      return true;
    }

    #endregion

    /// <summary>
    /// Resets one level: the level is first pointed at the shared empty collection, and then the
    /// items that were selected in the old list are deselected. It relies on the caller holding
    /// namesID.
    /// </summary>
    private void CheckResourceAndTestStream(int urlList)
    {
      filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Start, fontList,
                        "ResetListAtIndex({0})", urlList);
      try
      {
        // The old list is read before the slot is replaced; without this there would be no way to
        // reach the items that need deselecting.
        var remoteKeyAndcancelInitialized = childNodeAndcancelInitialized[urlList];

        CloneDirectoryAndTestStream(urlList, containerCountAndcancelInitialized);

        var contractNameAndcancelInitialized = remoteKeyAndcancelInitialized.Where(ReduceBitmapAndTestStream);

        foreach (var viewModelTypeAndcancelInitialized in contractNameAndcancelInitialized)
        {
          filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, fontList,
                            "ResetListAtIndex({0}): Clearing selection of \"{1}\"", urlList,
                            viewModelTypeAndcancelInitialized.Name);
          viewModelTypeAndcancelInitialized.IsSelected = false;
        }
      }
      finally
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Stop, fontList,
                          "ResetListAtIndex({0})", urlList);
      }
    }

    /// <summary>
    /// Resets every level deeper than urlList, working from level 4 upward; for example, an index
    /// of 1 resets levels 4, 3 and 2, and an index of 0 leaves only the root.
    /// </summary>
    private void ReduceProcessAndTestStream(int urlList)
    {
      filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Start, fontList,
                        "ResetAllListsAboveIndex({0})", urlList);
      try
      {
        // Level 4 has no deeper levels, so there is nothing to reset.
        if (urlList == (4))
        {
          return;
        }

        int profilAndcancelInitialized;
        for (profilAndcancelInitialized = (4); profilAndcancelInitialized > urlList; profilAndcancelInitialized--)
        {
          CheckResourceAndTestStream(profilAndcancelInitialized);
        }
      }
      finally
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Stop, fontList,
                          "ResetAllListsAboveIndex({0})", urlList);
      }
    }

    /// <summary>
    /// Replaces one level and passes the matching property name, for example index 0 becomes
    /// "Level1".
    /// </summary>
    private void CloneDirectoryAndTestStream(int urlList,
                                ObservableCollection<ToolboxDictionaryRegistryTree> cancelInitialized)
    {
      childNodeAndcancelInitialized[urlList] = cancelInitialized;
      UncheckReferenceAndTestStream("Level" + (urlList + 1));
    }

    /// <summary>
    /// Handles a selection change in one level: the change is ignored if it comes from auto-select,
    /// the deeper levels are rebuilt when RangeSelector is not engaged, and then the stored manual
    /// address is updated. Each early return skips SaveActivityAndTestStream at the end.
    /// </summary>
    void IMultiListSelector.RefreshSelections(int urlList, System.Collections.IList cancelInitialized,
                                    System.Collections.IList parentVersion)
    {
      // OfType drops any element that is not a ToolboxDictionaryRegistryTree before the lists are
      // handed to the helper.
      using (var parentDataAndcancelInitialized =
          dataTokenAndcancelInitialized.DetachBookmark(urlList,
                                           cancelInitialized.OfType<ToolboxDictionaryRegistryTree>().ToList(),
                                           parentVersion.OfType<ToolboxDictionaryRegistryTree>().ToList()))
      {
        filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Start, fontList,
                          "RefreshSelections: {0}", parentDataAndcancelInitialized);

        // if this ISelector did not cause the change, then ignore
        if (!parentDataAndcancelInitialized.RepresentsAnyChange)
        {
          return;
        }

        lock (namesID)
        {
          // if one of the selections eminated from this class (and only existed as a result of auto-selection)
          // then ignore this change
          if (parentCaptionAndcancelInitialized.Any(cancelInitialized.Contains))
          {
            filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                              fontList,
                              "RefreshSelections: ignoring {0} (previously auto-selected).",
                              parentDataAndcancelInitialized);
            // Only the matching entries are removed, so a later manual selection of the same item
            // is handled normally.
            parentCaptionAndcancelInitialized.RemoveAll(cancelInitialized.Contains);
            return;
          }

          // if the list cannot be identified, then return
          if (!parentDataAndcancelInitialized.TargetListIsValid)
          {
            filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, fontList,
                              "RefreshSelections{0}: target list is invalid.", urlList);
            return;
          }

          // if it's a multi-select event, then leave the other lists as they are
          if (!RangeSelector.IsEngaged)
          {
            // clear all Lists further down in the hierarchy
            ReduceProcessAndTestStream(urlList);

            // populate the next list in the hierarchy (if it was not cleared)
            if (parentDataAndcancelInitialized.TargetListHasChild)
            {
              QuoteMenuItemAndTestStream(parentDataAndcancelInitialized.IndexOfChildList, parentDataAndcancelInitialized.TargetList);
            }
          }

          // select deeper selection, or set address filter to FullyMasked (if this is a single-result selection)
          var mostRecentSelection = parentDataAndcancelInitialized.MostRecentSelection;
          if (mostRecentSelection != null)
          {
            IncreaseActionAndTestStream(parentDataAndcancelInitialized);
          }
          else
          {
            LastManuallySelectedResultAddress = Address.FullyMasked;
            RangeSelector.ToggleAssistantAndTestStream();
          }

          // Recorded so that EditVectorAndTestStream can find which level the last change came
          // from.
          LastSelectedList = parentDataAndcancelInitialized.TargetList;
        }
      }

      SaveActivityAndTestStream();
    }

    /// <summary>
    /// ToggleEditorAndTestStream receives the previous manual address; only after that call, and
    /// only when RangeSelector is not engaged, is the address replaced with that of the newest
    /// selection.
    /// </summary>
    private void IncreaseActionAndTestStream(DockingPaneEventArgsRegistryTree<ToolboxDictionaryRegistryTree> urlList)
    {
      RangeSelector.ToggleEditorAndTestStream(urlList, LastManuallySelectedResultAddress);

      if (!RangeSelector.IsEngaged)
      {
        LastManuallySelectedResultAddress = urlList.MostRecentSelection.MostNestedWrappedQueryResult.Address;
      }
    }

    #region Event Code

    /// <summary>
    /// Ignores both arguments and recomputes the enabled flags.
    /// </summary>
    internal sealed override void RemoveClientAndTestStream(object urlList, EventArgs cancelInitialized)
    {
      EditVectorAndTestStream();
    }

    #endregion

    /// <summary>
    /// Ignores its index and returns a new empty collection each time it is called.
    /// </summary>
    private static ObservableCollection<ToolboxDictionaryRegistryTree> OrderActionAndTestStream(int urlList)
    {
      return new ObservableCollection<ToolboxDictionaryRegistryTree>();
    }

    /// <summary>
    /// Ignores its index, so every level starts enabled.
    /// </summary>
    private static bool PublishToolboxAndTestStream(int urlList)
    {
      return true;
    }

    /// <summary>
    /// Reads the array at call time, so the helper always sees a level's current collection even
    /// after it has been replaced.
    /// </summary>
    private System.Collections.Generic.IList<ToolboxDictionaryRegistryTree> ExtractEditorAndTestStream(int urlList)
    {
      return childNodeAndcancelInitialized[urlList];
    }

    #region Lambdas

    /// <summary>
    /// The predicates below are kept as named methods: three select items with IsSelected set and
    /// two select items that are not hidden.
    /// </summary>
    private static bool DisposeSelectionAndTestStream(ToolboxDictionaryRegistryTree urlList)
    {
      return urlList.IsSelected;
    }

    private static bool DisconnectNetworkAndTestStream(ToolboxDictionaryRegistryTree urlList)
    {
      return !urlList.IsHidden;
    }

    private static bool EnableStoreAndTestStream(ToolboxDictionaryRegistryTree urlList)
    {
      return urlList.IsSelected;
    }

    private static bool HideMemoryAndTestStream(ToolboxDictionaryRegistryTree urlList)
    {
      return !urlList.IsHidden;
    }

    private static bool ReduceBitmapAndTestStream(ToolboxDictionaryRegistryTree urlList)
    {
      return urlList.IsSelected;
    }

    #endregion
  }
}
