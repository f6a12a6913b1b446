/*
 * Builds the "Monitor Functions" soft-key menu tree once, on demand, with one branch per main
 * monitor instance and one per studio monitor instance. MonitorFunctionsBranch takes a lock and,
 * while the cached root is null, calls ViewActivity, which creates and fills the root.
 * ResolvePane, ShowStore and EnableBitmap each return a sub-branch of 24 numbered items split into
 * four blocks of six. All main monitor branches are added before any studio monitor branch, and
 * some items appear only under the lowest main monitor instance.
 */
using System.Linq;

using PRIRORA;
using PRIRORA.Engine.External;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
  internal sealed class ViewEventArgsToolboxSite : DeviceTableToolboxSite
  {
    /// <summary>
    /// Cached root of the Monitor Functions tree. It is null until the first read of
    /// MonitorFunctionsBranch and is then returned unchanged.
    /// </summary>
    private MenuListNode lastCancel;
    /// <summary>
    /// Lock object for the lazy build. It is held across the whole of ViewActivity because the root
    /// is assigned before its children are added.
    /// </summary>
    private readonly object namesSet = new object();

    #region Constructors
    public ViewEventArgsToolboxSite()
    {
    } // constructor
    #endregion // Constructors

    #region Display routines
    public PRIRORA.UIFramework.MenuListNode MonitorFunctionsBranch
    {
      get
      {
        lock (namesSet)
        {
          // Create the Monitor Functions branch, as required.
          if (lastCancel == null)
          {
            ViewActivity();
          } // if
          return lastCancel;
        }
      }
    } // MonitorFunctionsBranch
    #endregion // Display routines

    #region Implementation
    /// <summary> EXT 1 and EXT 2 </summary>
    private MenuListNode ResolvePane(string queryHeader, int currentKeywords, int firstUserData)
    {
      // Produces a node titled "Ext1" or "Ext2" from firstUserData. The node holds a single item
      // that selects that external as the main monitor source, then four blocks of six numbered
      // items. currentKeywords carries the main monitor instance into every item, and queryHeader
      // is passed through unchanged.
      MenuListNode extpnl = ToggleDomain("Ext" + firstUserData);
      SoftKeyFunctionMenuItem ref1 = new SoftKeyFunctionMenuItem("Ext" + firstUserData, "MonitorSectionMainMonitorSource.Ext" + firstUserData, AssignerRegularity.MainMonitor, currentKeywords, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
      extpnl.AddChild(new FunctionMenuListNode(ref1));

      for (int ii = 0; ii < 4; ++ii)
      {
        // The blocks cover 1-6, 7-12, 13-18 and 19-24: for ii of 2, begIndex is 13 and endIndex is
        // 18, and the inner loop includes endIndex.
        int begIndex = ii * 6 + 1;
        int endIndex = begIndex + 5;
        MenuListNode block = ToggleDomain("Ext" + firstUserData + ": " + begIndex + "-" + endIndex);
        for (int nn = begIndex; nn <= endIndex; ++nn)
        {
          // The item number is part of the function name, e.g. "MonitorSectionExternal2Select.13",
          // while the fifth argument stays 0.
          SoftKeyFunctionMenuItem currItem = new SoftKeyFunctionMenuItem("Ext" + firstUserData + ": " + nn, "MonitorSectionExternal" + firstUserData + "Select." + nn, AssignerRegularity.MainMonitor, currentKeywords, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);

          block.AddChild(new FunctionMenuListNode(currItem));
        } // for
        extpnl.AddChild(block);
      } // for
      return extpnl;
    } // ResolvePane

    /// <summary> Ext sum selection: Sum 1 to 24 </summary>
    private MenuListNode ShowStore(string queryHeader, int currentKeywords, int firstUserData)
    {
      // Uses the same four-by-six layout as ResolvePane, but all 24 items share one function name
      // and are told apart by the fifth argument instead.
      MenuListNode extpnl = ToggleDomain("Ext" + firstUserData + " Sum");
      for (int ii = 0; ii < 4; ++ii)
      {
        int begIndex = ii * 6 + 1;
        int endIndex = begIndex + 5;
        MenuListNode block = ToggleDomain("Sum: " + begIndex + "-" + endIndex);
        for (int nn = begIndex; nn <= endIndex; ++nn)
        {
          // The fifth argument is zero-based, so "Sum: 1" passes 0 and "Sum: 24" passes 23. The
          // query header gets " Ext" plus the number appended, e.g. "Main Monitor 1 Ext1".
          SoftKeyFunctionMenuItem currItem = new SoftKeyFunctionMenuItem("Sum: " + nn, "MonitorSectionExt" + firstUserData + "SumSelect", AssignerRegularity.MainMonitor, currentKeywords, nn - 1, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader + " Ext" + firstUserData, null, null);
          block.AddChild(new FunctionMenuListNode(currItem));
        } // for
        extpnl.AddChild(block);
      } // for
      return extpnl;
    } // ShowStore

    /// <summary>
    /// Builds the studio monitor "Source" branch: 24 source-select items in blocks of six, each
    /// numbered in its function name as in ResolvePane. Items use StudioMonitor regularity, with
    /// currentKeywords as the studio instance.
    /// </summary>
    private MenuListNode EnableBitmap(string queryHeader, int currentKeywords)
    {
      MenuListNode extpnl = ToggleDomain("Source");
      for (int ii = 0; ii < 4; ++ii)
      {
        int begIndex = ii * 6 + 1;
        int endIndex = begIndex + 5;
        MenuListNode block = ToggleDomain("Source: " + begIndex + "-" + endIndex);
        for (int nn = begIndex; nn <= endIndex; ++nn)
        {
          SoftKeyFunctionMenuItem currItem = new SoftKeyFunctionMenuItem("Source: " + nn, "StudioMonitorMonitorSourceSelect." + nn, AssignerRegularity.StudioMonitor, currentKeywords, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);

          block.AddChild(new FunctionMenuListNode(currItem));
        } // for
        extpnl.AddChild(block);
      } // for
      return extpnl;
    } // EnableBitmap

    /// <summary>
    /// Fills the cached root; the caller's lock and null check make this run once. Each main
    /// monitor branch gets, in order, Cut, Dim, the Ext1 and Ext2 panes, Insert A and B, Alt
    /// Return, Alt Input and two preset recalls. The Ext1 Sum extras are added only for the lowest
    /// instance.
    /// </summary>
    private void ViewActivity()
    {
      if (lastCancel == null) // should be
      {
        this.lastCancel = ToggleDomain("Monitor Functions");

        foreach (int cx in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MainMonitor))
        {
          // The header serves both as the branch title and as the query header of every item under
          // it, e.g. "Main Monitor 2" for cx of 2.
          string queryHeader = "Main Monitor " + cx;
          MenuListNode mainBranch = ToggleDomain(queryHeader);

          // Assigner functions
          SoftKeyFunctionMenuItem mainCuts = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.MainMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(mainCuts));

          SoftKeyFunctionMenuItem dims = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.MainMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(dims));

          // Both external panes are built for every main monitor instance; passing 1 and 2 selects
          // the Ext1 and Ext2 titles and function names.
          mainBranch.AddChild(ResolvePane(queryHeader, cx, 1));
          mainBranch.AddChild(ResolvePane(queryHeader, cx, 2));

          // Only the instance equal to Min gets the Ext1 Sum selection pane. Other instances skip
          // it, so their branches have one fewer child at this point.
          if (cx == AssignerRegularityHelper.Min(AssignerRegularity.MainMonitor))
          {
            mainBranch.AddChild(ShowStore(queryHeader, cx, 1));
          }

          SoftKeyFunctionMenuItem instANum = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.MainMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(instANum));

          SoftKeyFunctionMenuItem instBNum = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.MainMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(instBNum));
          
          SoftKeyFunctionMenuItem altReturn = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.MainMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(altReturn));
          
          SoftKeyFunctionMenuItem altInput = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.MainMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(altInput));

          if (cx == AssignerRegularityHelper.Min(AssignerRegularity.MainMonitor))
          {
            // This item is also limited to the lowest instance, and unlike the other items it
            // passes 1 as the fifth argument.
            SoftKeyFunctionMenuItem ext1sum = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.MainMonitor, cx, 1, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
            mainBranch.AddChild(new FunctionMenuListNode(ext1sum));
          }

          SoftKeyFunctionMenuItem ext1SmartMainLevel = new SoftKeyFunctionMenuItem("Recall Main Level Preset", "MonitorSectionMainLevel.RecallPresetLevel", AssignerRegularity.MainMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(ext1SmartMainLevel));
          
          SoftKeyFunctionMenuItem ext2SmartAltTrim = new SoftKeyFunctionMenuItem("Recall Alt Trim Level Preset", "MonitorSectionAltTrim.RecallPresetLevel", AssignerRegularity.MainMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(ext2SmartAltTrim));

          lastCancel.AddChild(mainBranch);
          
        } // foreach MainMonitor instance

        // Studio monitor branches follow all main monitor branches. Each holds Cut, Dim, Talkback
        // and Solo items, followed by the 24-entry Source branch.
        foreach (int cx in AssignerRegularityHelper.AllRegulars(AssignerRegularity.StudioMonitor))
        {
          string queryHeader = "Studio Monitor " + cx;
          MenuListNode mainBranch = ToggleDomain(queryHeader);

          // Assigner functions
          SoftKeyFunctionMenuItem spk = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.StudioMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(spk));

          SoftKeyFunctionMenuItem dims = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.StudioMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(dims));

          SoftKeyFunctionMenuItem externalA = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.StudioMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(externalA));

          SoftKeyFunctionMenuItem externalB = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.StudioMonitor, cx, 0, AssignerFunctionLocation.SoftKeyPanel, true, queryHeader, null, null);
          mainBranch.AddChild(new FunctionMenuListNode(externalB));
          mainBranch.AddChild(EnableBitmap(queryHeader, cx));

          lastCancel.AddChild(mainBranch);
        } // foreach StudioMonitor instance

      } // if
    } // ViewActivity
    #endregion // Implementation
  } // Idle reception toolbox Folder class
} // Idle reception toolbox Folder namespace
