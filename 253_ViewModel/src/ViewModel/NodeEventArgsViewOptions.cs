/*
 * Builds a fresh Path Live soft-key tree on each AllocateDevice call, with no caching. The tree
 * has one node per regular of three AssignerRegularity values. Under each regular node sits a Tx
 * Mode node holding two items, Rehearsal and On Air, tied to that regularity and regular number.
 */
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using PRIRORA.UIFramework;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel {
  /// <summary>
  /// This class is the view options that build the
  /// path live transmission mode tree for soft keys.
  /// </summary>
  internal sealed class NodeEventArgsViewOptions : XmlFileViewOptions {
    public NodeEventArgsViewOptions() {
    }

    /// <summary>
    /// This method creates a menuListNode.
    /// </summary>
    /// <returns> returns a menuListNode </returns>
    internal MenuListNode AllocateDevice() {
      MenuListNode pathLiveNode = SaveClient("Path Live");
      // Maps each regularity to the base label of its nodes. The three keys are distinct, so Add
      // cannot throw here.
      Dictionary<AssignerRegularity, string> regularityNames = new Dictionary<AssignerRegularity, string>();
      regularityNames.Add(AssignerRegularity.Directed_Regularity, "Path Live Global");
      regularityNames.Add(AssignerRegularity.Offset_Regularity, "Studio");
      regularityNames.Add(AssignerRegularity.Selection_Regularity, "Control Monitor");
      foreach (KeyValuePair<AssignerRegularity, string> kvp in regularityNames) {
        AssignerRegularity assignerRegularity = kvp.Key;
        string regularName = kvp.Value;
        foreach (int assignerRegularityNum in AssignerRegularityHelper.AllRegulars(assignerRegularity)) {
          // The number is appended only when the regularity has more than one regular. If
          // NumRegulars gives 2 and AllRegulars yields 1 and 2, the nodes are Studio 1 and Studio
          // 2; with one regular the label is plain Studio.
          string displayName = regularName + (AssignerRegularityHelper.NumRegulars(assignerRegularity) > 1 ? " " + assignerRegularityNum : string.Empty);
          MenuListNode regularNode = SaveClient(displayName);
          MenuListNode menuNode = SaveClient("Tx Mode");
          // Both items take this as their last constructor argument. With displayName Studio 1 the
          // prefix is "Studio 1: Tx Mode ", trailing space included.
          string txModePrefix = displayName + ": Tx Mode ";
          SoftKeyFunctionMenuItem rehearsalItem = new SoftKeyFunctionMenuItem("Rehearsal", "PressHold.TransmissionModeRehearsalOnOff", assignerRegularity, assignerRegularityNum, 0, AssignerFunctionLocation.Control, false, txModePrefix);
          menuNode.AddChild(new FunctionMenuListNode(rehearsalItem));
          SoftKeyFunctionMenuItem onAirItem = new SoftKeyFunctionMenuItem("On Air", "PressHold.TransmissionModeOnAirOnOff", assignerRegularity, assignerRegularityNum, 0, AssignerFunctionLocation.Control, false, txModePrefix);
          menuNode.AddChild(new FunctionMenuListNode(onAirItem));
          regularNode.AddChild(menuNode);
          pathLiveNode.AddChild(regularNode);
        }
      }
      return pathLiveNode;
    }
  }
}
