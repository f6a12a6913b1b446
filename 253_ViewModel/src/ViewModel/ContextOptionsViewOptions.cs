/*
 * Builds, once per instance, a fixed soft-key menu tree rooted at a "Menu Select" node and hands
 * it out through MenuSelectBranch. The getter takes branchLock, calls CreateMenuSelectBranch only
 * while the cached field is still null, and returns the stored node, so every later read gets the
 * same tree. CreateMenuSelectBranch makes named branch nodes through SaveClient, from the
 * XmlFileViewOptions base, and hangs FunctionMenuListNode leaves under them. Each leaf wraps a
 * SoftKeyFunctionMenuItem that pairs a display label with a screen-page identifier. Setup nests
 * Options and File Manager, and Tools sits beside Setup as the root's last child.
 */
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel {
  /// <summary>
  /// This class is the view options that build the
  /// menu select tree of screen pages for soft keys.
  /// </summary>
  internal class ContextOptionsViewOptions : XmlFileViewOptions {

    /// <summary>
    /// Cached root of the tree. It is null until the first MenuSelectBranch read, then set once and
    /// kept for the life of the instance, since nothing in the class clears it.
    /// </summary>
    private MenuListNode menuSelectBranch;
    /// <summary>
    /// This field is a lock object for thread-safety on
    /// the code that initializes the MenuSelectBranch.
    /// </summary>
    private readonly object branchLock = new object();

    public ContextOptionsViewOptions() {
    }

    /// <summary>
    /// This property returns the menu select node,
    /// creating it on first use.
    /// </summary>
    public MenuListNode MenuSelectBranch {
      get {
        // The lock is held across the null test, the build and the return. Two threads reading at
        // once therefore cannot each build a tree: the second waits and then sees the non-null
        // field. No reader gets the node while CreateMenuSelectBranch is still adding children to
        // it.
        lock (branchLock) {
          if ((menuSelectBranch == null)) {
            CreateMenuSelectBranch();
          }
          return menuSelectBranch;
        }
      }
    }

    /// <summary>
    /// This method creates the menu select node 
    /// with all needed attributes.
    /// </summary>
    private void CreateMenuSelectBranch() {
      // The field is assigned first and filled afterwards. Other readers never see the half-filled
      // node only because the caller holds branchLock for the whole build.
      menuSelectBranch = SaveClient("Menu Select");
      // Six root-level leaves, in this order, come before the Setup and Tools branches. Every leaf
      // in this method passes the same regularity, the two zeros, Root and false, and differs only
      // in label and identifier.
      menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageMenuRootItemChannelView", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageMenuRootItemAutomation", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageMenuRootItemOverview", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageMenuRootItemEffects", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageMenuRootItemMatrix", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      menuSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query", "ScreenPageMenuRootItemScreenQuery", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      // Setup is attached to the root at once and filled afterwards. Its children come in this
      // order: Options first, then four direct leaves, then File Manager last.
      MenuListNode setupNode = SaveClient("Setup");
      menuSelectBranch.AddChild(setupNode);
      MenuListNode optionsNode = SaveClient("Options");
      setupNode.AddChild(optionsNode);
      // Options gets nine leaves whose identifiers share the ScreenPageFullSetupOptionsItem
      // prefix, whereas the root leaves use ScreenPageMenuRootItem.
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageFullSetupOptionsItemConsole", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageFullSetupOptionsItemSystem", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageFullSetupOptionsItemSurface", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageFullSetupOptionsItemUser", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User Keys", "ScreenPageFullSetupOptionsItemUserKeys", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageFullSetupOptionsItemRemote", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network", "ScreenPageFullSetupOptionsItemNetwork", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("DAW", "ScreenPageFullSetupOptionsItemDaw", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      optionsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("External Control", "ScreenPageFullSetupOptionsItemExternalControl", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageFullSetupItemConsoleConfiguration", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageFullSetupItemLayerManager", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageFullSetupItemIO", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      // The label and identifier are independent strings: the label reads XY Routing while the
      // identifier ends in MelleNor. Changing the label alone leaves the identifier passed in
      // unchanged.
      setupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageFullSetupItemMelleNor", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      // File Manager is the last child of Setup and holds three leaves.
      MenuListNode fileManagerNode = SaveClient("File Manager");
      setupNode.AddChild(fileManagerNode);
      fileManagerNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageFullSetupFileManagerItemShowfiles", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      fileManagerNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Patch Manager", "ScreenPageFullSetupFileManagerItemPatchManager", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      fileManagerNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageFullSetupFileManagerItemPresets", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      // Tools is the last child of the root, after the six leaves and Setup, and has three leaves
      // of its own.
      MenuListNode toolsNode = SaveClient("Tools");
      menuSelectBranch.AddChild(toolsNode);
      toolsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Talkback Groups", "ScreenPageFullToolsItemTalkbackGroups", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      toolsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Signal Switcher", "ScreenPageFullToolsItemSignalSwitcher", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
      toolsNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Event Manager", "ScreenPageFullToolsItemEventManager", AssignerRegularity.Console_Regularity, 0, 0, AssignerFunctionLocation.Root, false)));
    }
  }
}
