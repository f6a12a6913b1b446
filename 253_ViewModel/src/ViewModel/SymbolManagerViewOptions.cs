using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel {
  /// <summary>
  /// This class is the view options that build the
  /// mute group masters tree for soft keys.
  /// </summary>
  internal class SymbolManagerViewOptions : XmlFileViewOptions {
    public SymbolManagerViewOptions() {
    }

    /// <summary>
    /// This method creates a menuListNode.
    /// </summary>
    /// <returns> returns a menuListNode </returns>
    internal MenuListNode ExtractTreeNode() {
      // A new tree is built on every call. Nothing is cached and no lock is taken.
      MenuListNode muteGroupNode = SaveClient("Mute Group Masters");
      // Both bounds are inclusive, so every mute group from Min to Max gets an entry.
      for (int muteGroupIndex = AssignerRegularityHelper.Min(AssignerRegularity.MuteGroup_Regularity); (muteGroupIndex <= AssignerRegularityHelper.Max(AssignerRegularity.MuteGroup_Regularity)); 
        muteGroupIndex++) {
        // Items are posted with Directed_Regularity index 0, and the mute group number is the
        // sub-index. Every entry shares one action string, and the sub-index tells them apart.
        muteGroupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(("MG Master " + muteGroupIndex), "MuteGroupingMasterSwitch", AssignerRegularity.Directed_Regularity, 0, muteGroupIndex, AssignerFunctionLocation.Control, false)));
      }
      return muteGroupNode;
    }
  }
}
