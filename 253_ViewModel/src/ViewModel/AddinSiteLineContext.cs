/*
 * Builds a fixed soft-key menu tree rooted at a "Menu Select" node the first time it is asked for,
 * and hands it out through MenuSelectBranch. The getter takes a lock, calls AddDisk only while the
 * stored root is still null, and returns that same root on every later call. AddDisk gets each
 * branch node from the inherited RegisterTextFile and attaches FunctionMenuListNode leaves, each
 * wrapping a SoftKeyFunctionMenuItem that has a caption and a function id string. Every leaf here
 * passes Regular1, two zeros and the Specifier location, so leaves differ only by caption and id.
 */
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework; 

namespace ViewModel
{
  class AddinSiteLineContext : ConditionServiceLineContext
  {
    /// <summary>
    /// Root of the menu tree. It stays null until the first read of MenuSelectBranch, and AddDisk
    /// then assigns it once.
    /// </summary>
    MenuListNode containerHandle;
    /// <summary>
    /// Used only as the lock target for building the tree. It is private, so no outside code can
    /// take the same lock.
    /// </summary>
    readonly object valuesList = new object();

    /// <summary>
    /// Builds nothing, so the cost of the tree is put off until the first read of MenuSelectBranch.
    /// </summary>
    public AddinSiteLineContext()
    {
    }

    public MenuListNode MenuSelectBranch
    {
        get
        {
            // The lock makes the null test and the build a single step. Two threads reading at the
            // same moment cannot both build a tree: the second waits and then gets the root the
            // first one built.
            lock (valuesList)
            {
                // The tree is built on the first read only; after that the stored root is returned
                // as it is.
                if (containerHandle == null)
                {
                    AddDisk();
                }
                
                return this.containerHandle;
            }
        }
    }

    /// <summary>
    /// Shape of the result: the root has eight children, which are six leaves followed by the Setup
    /// and Tools branches. Setup holds Options (nine leaves), four leaves and File Manager (three
    /// leaves), and Tools holds three leaves.
    /// </summary>
    void AddDisk()
    {
        // The root is stored before any child is added. The lock keeps other getter callers
        // waiting until it is filled. If an AddChild call throws partway through, the field keeps
        // the partly filled root, and later reads return it without a rebuild because the null
        // test no longer passes.
        this.containerHandle = RegisterTextFile("Menu Select");

        // The six top-level function leaves, added in sequence directly under the root.
        this.containerHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Channel View",
                "ScreenPageMenuRootItemChannelView",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        this.containerHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Automation",
                "ScreenPageMenuRootItemAutomation",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        this.containerHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Overview",
                "ScreenPageMenuRootItemOverview",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        this.containerHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Effects",
                "ScreenPageMenuRootItemEffects",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        this.containerHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Matrix",
                "ScreenPageMenuRootItemMatrix",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        this.containerHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Screen Query",
                "ScreenPageMenuRootItemScreenQuery",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        // Setup is attached to the root first and filled afterwards through the same setupHandle
        // reference, so the children added below end up under it.
        var setupHandle = RegisterTextFile("Setup");
        this.containerHandle.AddChild(setupHandle);
        // Options is the first child of Setup and holds nine leaves, which are added before any
        // other Setup child.
        var optionsHandle = RegisterTextFile("Options");
        setupHandle.AddChild(optionsHandle);
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Console",
                "ScreenPageFullSetupOptionsItemConsole",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "System",
                "ScreenPageFullSetupOptionsItemSystem",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Surface",
                "ScreenPageFullSetupOptionsItemSurface",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "User",
                "ScreenPageFullSetupOptionsItemUser",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "User Keys",
                "ScreenPageFullSetupOptionsItemUserKeys",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Remote",
                "ScreenPageFullSetupOptionsItemRemote",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Network",
                "ScreenPageFullSetupOptionsItemNetwork",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "DAW",
                "ScreenPageFullSetupOptionsItemDaw",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        optionsHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "External Control",
                "ScreenPageFullSetupOptionsItemExternalControl",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        // These four Setup leaves come after the Options branch and before File Manager.
        setupHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Console Configuration",
                "ScreenPageFullSetupItemConsoleConfiguration",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        setupHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Layer Manager",
                "ScreenPageFullSetupItemLayerManager",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        setupHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "I/O",
                "ScreenPageFullSetupItemIO",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        setupHandle.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "XY Routing",
                "ScreenPageFullSetupItemMelleNor",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        // File Manager is the last child of Setup and gets its three leaves after it has been
        // attached.
        var fileManagerHandle2 = RegisterTextFile("File Manager");
        setupHandle.AddChild(fileManagerHandle2);
        fileManagerHandle2.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Showfiles",
                "ScreenPageFullSetupFileManagerItemShowfiles",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        fileManagerHandle2.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Patch Manager",
                "ScreenPageFullSetupFileManagerItemPatchManager",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        fileManagerHandle2.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Presets",
                "ScreenPageFullSetupFileManagerItemPresets",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        // Tools is attached to the root, not to Setup, so it becomes the root's last child, after
        // Setup.
        var toolsSite2 = RegisterTextFile("Tools");
        this.containerHandle.AddChild(toolsSite2);
        toolsSite2.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Talkback Groups",
                "ScreenPageFullToolsItemTalkbackGroups",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        toolsSite2.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Signal Switcher",
                "ScreenPageFullToolsItemSignalSwitcher",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
        toolsSite2.AddChild(
            new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                "Event Manager",
                "ScreenPageFullToolsItemEventManager",
                AssignerRegularity.Regular1,
                0,
                0,
                AssignerFunctionLocation.Specifier)));
    }
  }
}
