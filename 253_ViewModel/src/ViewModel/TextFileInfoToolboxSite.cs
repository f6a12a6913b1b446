/*
 * Builds the "Menu Select" soft-key menu tree of screen-page, setup and tools functions once, on
 * demand. Callers read MenuSelectBranch, which takes a lock and, while the cached root is still
 * null, calls DisconnectPartition to fill it; later reads return that same tree.
 * DisconnectPartition writes the cached field directly. It creates every item with Console
 * regularity, instance 0 and the External location, so items differ only by label and function
 * name.
 */
using System;

using PRIRORA;
using PRIRORA.Engine.External;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
  internal class TextFileInfoToolboxSite : DeviceTableToolboxSite
  {
    /// <summary>
    /// Cached root of the Menu Select tree. It is null until the first read of MenuSelectBranch and
    /// is not reset anywhere in this class, so the tree is built at most once per instance.
    /// </summary>
    private MenuListNode outputAvailable;
    /// <summary>
    /// Lock object guarding the null check and the build of the cached root.
    /// </summary>
    private readonly object namesSet = new object();

    #region Constructors
    public TextFileInfoToolboxSite()
    {
    } // constructor
    #endregion // Constructors

    #region Display routines
    public PRIRORA.UIFramework.MenuListNode MenuSelectBranch
    {
      get
      {
        // The whole check-and-build runs inside the lock because DisconnectPartition assigns the
        // field before it adds children. An unlocked reader could otherwise see a non-null root
        // that is still being filled, or two first readers could each build a tree.
        lock (namesSet)
        {
          // Create the Menu Select branch, as required.
          if (outputAvailable == null)
          {
            DisconnectPartition();
          } // if
          return outputAvailable;
        }
      }
    } // MenuSelectBranch
    #endregion // Display routines

    #region Implementation
    /// <summary>
    /// Must run only while the lock is held and the field is null, as the property ensures; calling
    /// it again would replace the cached root with a new tree. Root children are added in this
    /// order: six screen-page items, then Setup, then Tools.
    /// </summary>
    private void DisconnectPartition()
    {
      
      // Assigned first so the following AddChild calls can hang items straight on the cached root.
      this.outputAvailable = ToggleDomain("Menu Select");
      // Screen pages
      this.outputAvailable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageMenuRootItemChannelView", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));

      // These screen-page items go directly on the root, ahead of any sub-branch, so they come
      // before Setup and Tools among the root's children.
      this.outputAvailable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageMenuRootItemAutomation", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
      this.outputAvailable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageMenuRootItemOverview", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
      this.outputAvailable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageMenuRootItemEffects", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
      this.outputAvailable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageMenuRootItemMatrix", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
      this.outputAvailable.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query", "ScreenPageMenuRootItemScreenQuery", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));



      // Setup receives its children in this order: the Options sub-branch, four direct setup
      // items, and then the File Manager sub-branch.
      MenuListNode setupBranchPartition = ToggleDomain("Setup");
      outputAvailable.AddChild(setupBranchPartition);

        // Options is nested under Setup rather than the root, and it receives nine console setup
        // items.
        MenuListNode consoleSetupBranch = ToggleDomain("Options");
        setupBranchPartition.AddChild(consoleSetupBranch);

          // Assigner functions
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageFullSetupOptionsItemConsole", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageFullSetupOptionsItemSystem", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageFullSetupOptionsItemSurface", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageFullSetupOptionsItemUser", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User Keys", "ScreenPageFullSetupOptionsItemUserKeys", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageFullSetupOptionsItemRemote", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network", "ScreenPageFullSetupOptionsItemNetwork", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("DAW", "ScreenPageFullSetupOptionsItemDaw", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          consoleSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("External Control", "ScreenPageFullSetupOptionsItemExternalControl", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));

        // Assigner functions
        setupBranchPartition.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageFullSetupItemConsoleConfiguration", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
        // These setup items are added after Options and before File Manager, so they sit between
        // the two sub-branches.
        setupBranchPartition.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageFullSetupItemLayerManager", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
        setupBranchPartition.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageFullSetupItemIO", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
        setupBranchPartition.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageFullSetupItemMelleNor", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));

        // File Manager is added to Setup after the four direct items, so it is Setup's last child;
        // it holds three file-related items.
        MenuListNode fileManagerBranch = ToggleDomain("File Manager");
        setupBranchPartition.AddChild(fileManagerBranch);
          // Assigner functions
          fileManagerBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageFullSetupFileManagerItemShowfiles", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          fileManagerBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Patch Manager", "ScreenPageFullSetupFileManagerItemPatchManager", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
          fileManagerBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageFullSetupFileManagerItemPresets", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));

      // Tools sits on the root beside Setup and holds three items. It is built last, after the
      // whole Setup subtree.
      MenuListNode toolsBranchPartition = ToggleDomain("Tools");
      outputAvailable.AddChild(toolsBranchPartition);

      toolsBranchPartition.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Talkback Groups", "ScreenPageFullToolsItemTalkbackGroups", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
      toolsBranchPartition.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Signal Switcher", "ScreenPageFullToolsItemSignalSwitcher", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
      toolsBranchPartition.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Event Manager", "ScreenPageFullToolsItemEventManager", AssignerRegularity.Console, 0, 0, AssignerFunctionLocation.External, false, null, null, null)));
    } // DisconnectPartition
    #endregion // Implementation
  } // Partition toolbox Folder class
} // Partition toolbox Folder namespace
