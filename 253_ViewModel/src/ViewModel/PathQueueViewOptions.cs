/*
 * Builds, once per instance, a Monitor Functions soft-key tree and returns it from
 * MonitorFunctionsBranch. That getter takes branchLock and calls CreateMonitorFunctionsBranch only
 * while the cached node is null. The builder adds one Main Monitor n node per Selection_Regularity
 * regular, then one Studio Monitor n node per Offset_Regularity regular. Main monitor nodes get
 * leaf items plus two external source subtrees from CreateExternalSourceNode; only the
 * lowest-numbered main monitor also gets the Ext1 Sum subtree from CreateExternalSumNode. Studio
 * monitor nodes get leaves plus a source subtree from CreateStudioSourceNode. All three helpers
 * split 24 sources into four groups of six.
 */
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel {
  /// <summary>
  /// This class is the view options that build the
  /// monitor functions tree for soft keys.
  /// </summary>
  internal sealed class PathQueueViewOptions : XmlFileViewOptions {

    /// <summary>
    /// Cached tree root. It is null until the first MonitorFunctionsBranch read, then kept for the
    /// instance's lifetime, as nothing in the class clears it.
    /// </summary>
    private MenuListNode monitorFunctionsBranch;
    /// <summary>
    /// This field is a lock object for thread-safety on
    /// the code that initializes the MonitorFunctionsBranch.
    /// </summary>
    private readonly object branchLock = new object();

    public PathQueueViewOptions() {
    }

    /// <summary>
    /// This property returns the monitor functions node,
    /// creating it on first use.
    /// </summary>
    public MenuListNode MonitorFunctionsBranch {
      get {
        // The lock spans the test, the build and the return. Concurrent first reads therefore
        // build one tree, and no caller receives it while CreateMonitorFunctionsBranch is still
        // adding monitor nodes.
        lock (branchLock) {
          if ((monitorFunctionsBranch == null)) {
            CreateMonitorFunctionsBranch();
          }
          return monitorFunctionsBranch;
        }
      }
    }

    /// <summary>
    /// This method creates a menuListNode 
    /// (a menu listnode) with all needed attributes.
    /// </summary>
    /// <param name="monitorName"> 
    /// name of the main monitor </param>
    /// <param name="regularityIndex">
    /// index of the main monitor </param>
    /// <param name="externalNumber">
    /// number of the external input </param>
    /// <returns> returns a menuListNode </returns>
    private MenuListNode CreateExternalSourceNode(string monitorName, int regularityIndex, int externalNumber) {
      // The node and its direct item share the label ExtN, e.g. Ext2 for externalNumber 2. The
      // direct item is added before the groups, so it is the node's first child.
      MenuListNode externalNode = SaveClient("Ext" + externalNumber.ToString());
      SoftKeyFunctionMenuItem externalItem = new SoftKeyFunctionMenuItem("Ext" + externalNumber.ToString(), "MonitorSectionMainMonitorSource.Ext" + externalNumber.ToString(), AssignerRegularity.Selection_Regularity, regularityIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
      externalNode.AddChild(new FunctionMenuListNode(externalItem));
      // Four groups of six give sources 1 through 24. For example, groupIndex 2 gives firstSource
      // 2*6+1 = 13 and lastSource 18, so with externalNumber 2 the group is labelled Ext2: 13-18.
      for (int groupIndex = 0; groupIndex < 4; groupIndex++) {
        int firstSource = groupIndex * 6 + 1;
        int lastSource = firstSource + 5;
        MenuListNode groupNode = SaveClient("Ext" + externalNumber.ToString() + ": " + firstSource.ToString() + "-" + lastSource.ToString());
        for (int source = firstSource; source <= lastSource; source++) {
          // Each source gets its own identifier, with the source number after the dot, e.g.
          // MonitorSectionExternal2Select.13. The fifth argument stays 0 and monitorName is passed
          // as the prefix.
          SoftKeyFunctionMenuItem sourceItem = new SoftKeyFunctionMenuItem("Ext" + externalNumber.ToString() + ": " + source.ToString(), "MonitorSectionExternal" + externalNumber.ToString() + "Select." + source.ToString(), AssignerRegularity.Selection_Regularity, regularityIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          groupNode.AddChild(new FunctionMenuListNode(sourceItem));
        }
        externalNode.AddChild(groupNode);
      }
      return externalNode;
    }

    /// <summary>
    /// This method creates a menuListNode (a menu listnode) 
    /// with all needed attributes.
    /// </summary>
    /// <param name="monitorName"> 
    /// name of the main monitor </param>
    /// <param name="regularityIndex">
    /// index of the main monitor </param>
    /// <param name="externalNumber">
    /// number of the external input </param>
    /// <returns> returns a menuListNode </returns>
    private MenuListNode CreateExternalSumNode(string monitorName, int regularityIndex, int externalNumber) {
      // The parenthesised concatenation gives Ext1 Sum for externalNumber 1. The group labels
      // below read Sum: 1-6 and so on, without the external number, unlike the groups in
      // CreateExternalSourceNode.
      MenuListNode sumNode = SaveClient(("Ext" + (externalNumber + " Sum")));
      for (int groupIndex = 0; (groupIndex < 4); groupIndex++) {
        int firstSource = ((groupIndex * 6) + 1);
        int lastSource = (firstSource + 5);
        MenuListNode groupNode = SaveClient(("Sum: " + (firstSource + ("-" + lastSource))));
        for (int source = firstSource; (source <= lastSource); source++) {
          // Unlike the source items, all 24 leaves share one identifier,
          // MonitorSectionExt1SumSelect for externalNumber 1. They are told apart only by the
          // fifth argument, source - 1, so source 1 passes 0 and source 24 passes 23. The prefix
          // appends the external number to the monitor name, e.g. Main Monitor 1 Ext1.
          SoftKeyFunctionMenuItem sourceItem = new SoftKeyFunctionMenuItem(("Sum: " + source), ("MonitorSectionExt" + (externalNumber + "SumSelect")), AssignerRegularity.Selection_Regularity, regularityIndex, (source - 1), AssignerFunctionLocation.Control, true, (monitorName + (" Ext" + externalNumber)));
          groupNode.AddChild(new FunctionMenuListNode(sourceItem));
        }
        sumNode.AddChild(groupNode);
      }
      return sumNode;
    }

    /// <summary>
    /// This method creates a menuListNode (a menu listnode) 
    /// with all needed attributes.
    /// </summary>
    /// <param name="monitorName"> 
    /// name of the studio monitor </param>
    /// <param name="regularityIndex">
    /// index of the studio monitor </param>
    /// <returns> returns a menuListNode </returns>
    private MenuListNode CreateStudioSourceNode(string monitorName, int regularityIndex) {
      // Uses the same four-by-six grouping as the external helpers, labelled Source: 1-6 through
      // Source: 19-24. Here the items use Offset_Regularity and the identifiers
      // StudioMonitorMonitorSourceSelect.n, with n from 1 to 24.
      MenuListNode sourceNode = SaveClient("Source");
      for (int groupIndex = 0; (groupIndex < 4); groupIndex++) {
        int firstSource = ((groupIndex * 6) + 1);
        int lastSource = (firstSource + 5);
        MenuListNode groupNode = SaveClient(("Source: " + (firstSource + ("-" + lastSource))));
        for (int source = firstSource; (source <= lastSource); source++) {
          SoftKeyFunctionMenuItem sourceItem = new SoftKeyFunctionMenuItem(("Source: " + source), ("StudioMonitorMonitorSourceSelect." + source), AssignerRegularity.Offset_Regularity, regularityIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          groupNode.AddChild(new FunctionMenuListNode(sourceItem));
        }
        sourceNode.AddChild(groupNode);
      }
      return sourceNode;
    }

    /// <summary>
    /// This method wraps an if-statement that
    /// allocates and fills a new monitor functions
    /// node if it is null.
    /// </summary>
    private void CreateMonitorFunctionsBranch() {
      // Repeats the getter's null test, so a call after the tree exists returns without adding
      // anything. When reached through the getter, which is its only caller here, the test always
      // passes.
      if ((monitorFunctionsBranch == null)) {
        monitorFunctionsBranch = SaveClient("Monitor Functions");
        // Main monitors are added before any studio monitor, so they come first among the branch's
        // children. Within each main node, children follow the order of the AddChild calls below.
        foreach (int monitorIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Selection_Regularity)) {
          string monitorName = ("Main Monitor " + monitorIndex);
          MenuListNode monitorNode = SaveClient(monitorName);
          SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.Selection_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(cutItem));
          SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.Selection_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(dimItem));
          // Both external inputs get a full source subtree using the monitor's own index. Each
          // main monitor therefore holds Ext1 and Ext2 nodes of 25 items apiece: one direct item
          // plus 24 grouped sources.
          monitorNode.AddChild(CreateExternalSourceNode(monitorName, monitorIndex, 1));
          monitorNode.AddChild(CreateExternalSourceNode(monitorName, monitorIndex, 2));
          // Only the main monitor whose index equals AssignerRegularityHelper.Min for
          // Selection_Regularity gets the Ext1 Sum subtree. If the regulars are 1 and 2 and Min
          // returns 1, Main Monitor 2 has no such node.
          if ((monitorIndex == AssignerRegularityHelper.Min(AssignerRegularity.Selection_Regularity))) {
            monitorNode.AddChild(CreateExternalSumNode(monitorName, monitorIndex, 1));
          }
          SoftKeyFunctionMenuItem insertAItem = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.Selection_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(insertAItem));
          SoftKeyFunctionMenuItem insertBItem = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.Selection_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(insertBItem));
          SoftKeyFunctionMenuItem altReturnItem = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.Selection_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(altReturnItem));
          SoftKeyFunctionMenuItem altInputItem = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.Selection_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(altInputItem));
          // This is the same Min test as above, so this toggle item and the Ext1 Sum subtree
          // appear together on one monitor only, sharing the label Ext1 Sum. It is the only item
          // in this method whose fifth argument is 1 rather than 0.
          if ((monitorIndex == AssignerRegularityHelper.Min(AssignerRegularity.Selection_Regularity))) {
            SoftKeyFunctionMenuItem extSumItem = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.Selection_Regularity, monitorIndex, 1, AssignerFunctionLocation.Control, true, monitorName);
            monitorNode.AddChild(new FunctionMenuListNode(extSumItem));
          }
          SoftKeyFunctionMenuItem recallMainLevelItem = new SoftKeyFunctionMenuItem("Recall Main Level Preset", "MonitorSectionMainLevel.RecallPresetLevel", AssignerRegularity.Selection_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(recallMainLevelItem));
          SoftKeyFunctionMenuItem recallAltTrimItem = new SoftKeyFunctionMenuItem("Recall Alt Trim Level Preset", "MonitorSectionAltTrim.RecallPresetLevel", AssignerRegularity.Selection_Regularity, monitorIndex, 0
            , AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(recallAltTrimItem));
          monitorFunctionsBranch.AddChild(monitorNode);
        }
        // Studio monitors follow, using Offset_Regularity and studio identifiers in every item.
        // They get Talkback and Solo, and no external, insert, alt or preset items.
        foreach (int monitorIndex in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Offset_Regularity)) {
          string monitorName = ("Studio Monitor " + monitorIndex);
          MenuListNode monitorNode = SaveClient(monitorName);
          SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.Offset_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(cutItem));
          SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.Offset_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(dimItem));
          SoftKeyFunctionMenuItem talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.Offset_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(talkbackItem));
          SoftKeyFunctionMenuItem soloItem = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.Offset_Regularity, monitorIndex, 0, AssignerFunctionLocation.Control, true, monitorName);
          monitorNode.AddChild(new FunctionMenuListNode(soloItem));
          // The Source subtree is the last child of each studio node, after its four leaves.
          monitorNode.AddChild(CreateStudioSourceNode(monitorName, monitorIndex));
          monitorFunctionsBranch.AddChild(monitorNode);
        }
      }
    }
  }
}
