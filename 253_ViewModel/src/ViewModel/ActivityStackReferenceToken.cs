/*
 * Builds a "Menu Select" menu tree on first demand and returns that same tree on every later read.
 * MenuSelectBranch is the only entry point. Under a private lock it checks the cached root field,
 * and while that field is null it calls RegisterActivity to fill it. RegisterActivity gets each
 * branch node from the inherited SaveIcon by label and hangs FunctionMenuListNode leaves wrapping
 * SoftKeyFunctionMenuItem beneath them, so the order of the AddChild calls alone fixes the tree's
 * shape. Every leaf here passes eOne, two zeros and eWholeScreen, and differs only in label and
 * function id.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using System;

namespace ViewModel
{
    internal class ActivityStackReferenceToken : ConditionEditorReferenceToken
    {
        /// <summary>
        /// Lock target used only by MenuSelectBranch. It covers both the null check and the build,
        /// so a second first-time reader waits and then finds the root already assigned.
        /// </summary>
        readonly object idCollection = new object();

        /// <summary>
        /// Root of the built tree. It is null until the first read of MenuSelectBranch, and no
        /// shown code sets it back to null.
        /// </summary>
        MenuListNode uriCollection;

        public ActivityStackReferenceToken()
        {
            
        }

        /// <summary>
        /// The first read builds 27 nodes counting the root. Later reads return the cached root
        /// without rebuilding, so every caller shares one tree object.
        /// </summary>
        public MenuListNode MenuSelectBranch
        {
            get
            {
                lock (idCollection)
                {
                    // Checked inside the lock, so a thread that waited while another built the
                    // tree skips the rebuild.
                    if (uriCollection == null)
                    {
                        RegisterActivity();
                    }
                    return uriCollection;
                }
            }
        }

        /// <summary>
        /// Assigns uriCollection before adding any children, so running it outside the lock in
        /// MenuSelectBranch would let a reader return a partly filled root.
        /// </summary>
        void RegisterActivity()
        {
            // The six leaves below take the root's first six child positions, ahead of the Setup
            // and Tools branches.
            uriCollection = SaveIcon("Menu Select");

            uriCollection.AddChild(new FunctionMenuListNode(
               new SoftKeyFunctionMenuItem("Channel View",
                   "ScreenPageMenuRootItemChannelView",
                   AssignerRegularity.eOne,
                   0, 0, AssignerFunctionLocation.eWholeScreen))
               );

            uriCollection.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Automation",
                    "ScreenPageMenuRootItemAutomation",
                    AssignerRegularity.eOne,
                    0, 0, AssignerFunctionLocation.eWholeScreen))
                );

            uriCollection.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Overview",
                    "ScreenPageMenuRootItemOverview",
                    AssignerRegularity.eOne,
                    0, 0, AssignerFunctionLocation.eWholeScreen))
                );

            uriCollection.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Effects",
                    "ScreenPageMenuRootItemEffects",
                    AssignerRegularity.eOne,
                    0, 0, AssignerFunctionLocation.eWholeScreen))
                );

            uriCollection.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Matrix",
                    "ScreenPageMenuRootItemMatrix",
                    AssignerRegularity.eOne,
                    0, 0, AssignerFunctionLocation.eWholeScreen))
                );

            uriCollection.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Screen Query",
                    "ScreenPageMenuRootItemScreenQuery",
                    AssignerRegularity.eOne,
                    0, 0, AssignerFunctionLocation.eWholeScreen))
                );

            {
                // In order, Setup holds the Options sub-branch, four leaves and then the File
                // Manager sub-branch. The surrounding braces only limit the scope of setup,
                // options and fileManager.
                MenuListNode setup = SaveIcon("Setup");
                uriCollection.AddChild(setup);

                MenuListNode options = SaveIcon("Options");
                setup.AddChild(options);

                options.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Console",
                        "ScreenPageFullSetupOptionsItemConsole",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                options.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("System",
                        "ScreenPageFullSetupOptionsItemSystem",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                options.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Surface",
                        "ScreenPageFullSetupOptionsItemSurface",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                options.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("User",
                        "ScreenPageFullSetupOptionsItemUser",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                options.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Remote",
                        "ScreenPageFullSetupOptionsItemRemote",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                options.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Network",
                        "ScreenPageFullSetupOptionsItemNetwork",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                // These four leaves follow Options in Setup's child list, so Options stays Setup's
                // first child and File Manager its last.
                setup.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Console Configuration",
                        "ScreenPageFullSetupItemConsoleConfiguration",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                setup.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Layer Manager",
                        "ScreenPageFullSetupItemLayerManager",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                setup.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("I/O",
                        "ScreenPageFullSetupItemIO",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                setup.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("XY Routing",
                        "ScreenPageFullSetupItemMelleNor",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                // File Manager is Setup's last child and holds three leaves.
                MenuListNode fileManager = SaveIcon("File Manager");
                setup.AddChild(fileManager);

                fileManager.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Showfiles",
                        "ScreenPageFullSetupFileManagerItemShowfiles",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                fileManager.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Patch Manager",
                        "ScreenPageFullSetupFileManagerItemPatchManager",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );

                fileManager.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Presets",
                        "ScreenPageFullSetupFileManagerItemPresets",
                        AssignerRegularity.eOne,
                        0, 0, AssignerFunctionLocation.eWholeScreen))
                    );
            }

            // Tools is the root's eighth and last child, after the six leaves and Setup, and it
            // holds three leaves.
            MenuListNode tools = SaveIcon("Tools");
            uriCollection.AddChild(tools);

            tools.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Talkback Groups",
                    "ScreenPageFullToolsItemTalkbackGroups",
                    AssignerRegularity.eOne,
                    0, 0, AssignerFunctionLocation.eWholeScreen))
                );

            tools.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Signal Switcher",
                    "ScreenPageFullToolsItemSignalSwitcher",
                    AssignerRegularity.eOne,
                    0, 0, AssignerFunctionLocation.eWholeScreen))
                );

            tools.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem("Event Manager",
                    "ScreenPageFullToolsItemEventManager",
                    AssignerRegularity.eOne,
                    0, 0, AssignerFunctionLocation.eWholeScreen))
                );
        }
    }
}
