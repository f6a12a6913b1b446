/*
 * Builds a "Path Functions" menu tree with one submenu per path regularity, and under each of
 * those one submenu per visible path holding the soft-key functions that path supports. The static
 * constructor fixes the regularity order once from option flags. PrintPlugin picks one of two
 * builder methods, depending on whether the system is a live family, and hands it to
 * DisconnectOptions, which asks CleanPane for each regularity's node. For each regularity a
 * builder is first called with a null parent as a probe that only reports whether any function
 * applies. It is then called once per visible path to build that path's items, and a submenu is
 * attached only after it has received at least one function.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    /// <summary>
    /// Builds the path functions menu for each path regularity
    /// </summary>
    internal sealed class DockingPaneInvokerViewOptions : XmlFileViewOptions
    {        
        /// <summary>
        /// Signature shared by JoinToolbar and DetachPlugin. A null parent node means probe only:
        /// the method reports whether the regularity has any function but builds nothing. Otherwise
        /// it adds a submenu for one path under the parent and returns whether it did.
        /// </summary>
        private delegate bool ImageListViewOptions(MenuListNode parentNode, AssignerRegularity regularity, int regular, string pathLabel);

        /// <summary>
        /// Passed to FragmentNodeItems, together with the visible display numbers, when each
        /// regularity node is finished.
        /// </summary>
        public const int activeNames = 12;

        /// <summary>
        /// Lock object held by PrintPlugin and then again by CleanPane on the same thread; C#
        /// monitor locks are reentrant, so the nested acquire does not block.
        /// </summary>
        private readonly object firstId = new object();
    
        /// <summary>
        /// Ordered regularities to offer; this order is the order of the submenus under the root.
        /// It is only assigned in the static constructor.
        /// </summary>
        private static readonly AssignerRegularity[] colorCache;

        /// <summary>
        /// The order is dry input, active paths, outputs, then inputs, each followed by its dry
        /// variant when HasDryPaths is set. After those comes each optional regularity whose option
        /// is on, and Background is always last. Example: with HasDryPaths and every optional flag
        /// off, the array is DryInput, ActivePaths, Outputs, Inputs, Background; with all flags on
        /// it holds fourteen entries.
        /// </summary>
        static DockingPaneInvokerViewOptions()
        {
            var dryInputs = Options.Options.HasDryPaths
                ? new List<AssignerRegularity> { AssignerRegularity.DryInput, AssignerRegularity.DryPaths }
                : new List<AssignerRegularity> { AssignerRegularity.DryInput };

            var activePaths = Options.Options.HasDryPaths
                ? new List<AssignerRegularity> { AssignerRegularity.ActivePaths, AssignerRegularity.ActivePathsDry }
                : new List<AssignerRegularity> { AssignerRegularity.ActivePaths };

            var outputs = Options.Options.HasDryPaths
                ? new List<AssignerRegularity> { AssignerRegularity.Outputs, AssignerRegularity.OutputsDry }
                : new List<AssignerRegularity> { AssignerRegularity.Outputs };

            var inputs = Options.Options.HasDryPaths
                ? new List<AssignerRegularity> { AssignerRegularity.Inputs, AssignerRegularity.InputsDry }
                : new List<AssignerRegularity> { AssignerRegularity.Inputs };

            // ToList copies dryInputs, so the AddRange and Add calls below grow a new list rather
            // than dryInputs itself.
            var aggregateArray = dryInputs.ToList();

            aggregateArray.AddRange(activePaths);

            aggregateArray.AddRange(outputs);

            aggregateArray.AddRange(inputs);
            
            if (Options.Options.HasMatrices)
            {
                aggregateArray.Add(AssignerRegularity.Sources);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                aggregateArray.Add(AssignerRegularity.ActiveTbPaths);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                aggregateArray.Add(AssignerRegularity.SoloPaths);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                aggregateArray.Add(AssignerRegularity.ActiveTrackbusesAndTb);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                aggregateArray.Add(AssignerRegularity.ActiveMixMinusPaths);
            }

            aggregateArray.Add(AssignerRegularity.Background);

            colorCache = aggregateArray.ToArray();
        }

        public DockingPaneInvokerViewOptions()
        {
        }

        /// <summary>
        /// Hands the same ordered regularity array to PathLabelsMonitor, so labels are monitored
        /// for the regularities this menu offers.
        /// </summary>
        public void RebuildBookmark()
        {
            PathLabelsMonitor.MonitorRegularities(colorCache);
        }

        /// <summary>
        /// Prefers the monitored label for the path's regular number. When that lookup returns
        /// null, it falls back to the display number as invariant-culture text. Example: regular 40
        /// shown as display 3 with no label gives "3".
        /// </summary>
        private string FindToolbox(AssignerRegularity nameToken, int reasonCount, int syncObjectLength)
        {
            return PathLabelsMonitor.GetPathLabel(nameToken, reasonCount) ?? syncObjectLength.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Fills the root node with per-regularity submenus while holding the lock. The live family
        /// fills each path submenu through DetachPlugin and other systems through JoinToolbar.
        /// </summary>
        public MenuListNode PrintPlugin()
        {
            MenuListNode plugin = SaveClient("Path Functions");

            lock (firstId)
            {
                if(Options.Options.IsLiveFamily)
                {
                    DisconnectOptions(plugin, colorCache, DetachPlugin);
                }
                else
                {
                    DisconnectOptions(plugin, colorCache, JoinToolbar);
                }
                
                return plugin;
            }
         }

        /// <summary>
        /// Adds, in colorCache order, each regularity node that came back non-null with children.
        /// On the live family the "Selected Path" node is then inserted at index 0 so it comes
        /// first, but only if at least one regularity node was added; otherwise the root stays
        /// empty.
        /// </summary>
        private void DisconnectOptions(MenuListNode nameToken, AssignerRegularity[] reasonCount, ImageListViewOptions syncObjectLength)
        {
            bool flag = false;
            foreach(AssignerRegularity reg in reasonCount)
            {
                MenuListNode node = CleanPane(reg, syncObjectLength);
                if(node != null && node.ReadOnlyChildren.Count > 0)
                {
                    nameToken.AddChild(node);
                    flag = true;
                }
            }

            if(Options.Options.IsLiveFamily && flag)
            {
                MenuListNode temp = NavigateDomain();
                nameToken.InsertChild(0, temp);
            }

        }

        /// <summary>
        /// Returns null when the probe says the regularity has no functions, which makes
        /// DisconnectOptions skip it.
        /// </summary>
        private MenuListNode CleanPane(AssignerRegularity nameToken, ImageListViewOptions reasonCount)
        {
            lock(firstId)
            {
                if(!reasonCount(null, nameToken, 0, null))//Path source group is not active for this system. Do dont show
                {
                    return null;
                }

                // The regularity's long label becomes the text of its submenu.
                MenuListNode theNode = SaveClient(nameToken.LongLabel());

                // Maps a display number to the regular number that labels and menu items are keyed
                // by.
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(nameToken);
                
                var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(nameToken);

                // Walks display numbers 1..Count, reading the visible number at each position and
                // mapping it to its regular number; hidden paths get no entry.
                for (int disp = 1; disp <= displayNumbers.Count; disp += 1)
                {

                    // Example: visible numbers [1, 2, 5] give num 5 at disp 3, and
                    // displayToRegular[5] supplies its regular number.
                    int num = displayNumbers[disp - 1];
                    int regular = displayToRegular[num];

                    var label = FindToolbox(nameToken, regular, num);

                    // The return value is ignored here, so a path with no functions simply adds
                    // nothing to theNode.
                    reasonCount(theNode, nameToken, regular, label);
                }

                // The result of FragmentNodeItems is returned rather than theNode itself, and that
                // result is what DisconnectOptions checks and attaches.
                return theNode.FragmentNodeItems(displayNumbers, activeNames);
            }
        }

        /// <summary>
        /// Non-live builder. Its items are Mute, a talkback group (Talkback, Local Talkback, Ident,
        /// Tone), Input Tone, Insert plus InsertB when there are two inserts, Cue, and finally a
        /// nested Backfeed Controls submenu. Every item carries the regularity, regular number and
        /// path label it was called with.
        /// </summary>
        private bool JoinToolbar(MenuListNode nameToken, AssignerRegularity reasonCount, int syncObjectLength, string activeKeywords)
        {
            bool flag = false;

            // In probe mode no node is made, so each capability test below still sets flag but no
            // item is built.
            MenuListNode parentNode = null;

            if(nameToken != null)
            {
                parentNode = SaveClient(activeKeywords);                
            }

            if (PathRegularityConfig.HasMute(reasonCount))
            {
                flag = true;

                if (parentNode != null) { 
                    SoftKeyFunctionMenuItem parentItem = new SoftKeyFunctionMenuItem("Mute", "FaderMute", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(parentItem));
                }
            }

            if (PathRegularityConfig.HasToneIdTbInject(reasonCount))
            {
                flag = true;

                if (parentNode != null) { 
                    SoftKeyFunctionMenuItem menuItem = new SoftKeyFunctionMenuItem("Talkback", "Momentary.Talkback", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem));

                    SoftKeyFunctionMenuItem menuItem2 = new SoftKeyFunctionMenuItem("Local Talkback", "Momentary.LocalTalkback", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem2));

                    SoftKeyFunctionMenuItem menuItem3 = new SoftKeyFunctionMenuItem("Ident", "Ident", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem3));

                    SoftKeyFunctionMenuItem menuItem4 = new SoftKeyFunctionMenuItem("Tone", "Tone", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem4));
                }
            }

            if (PathRegularityConfig.HasInputTone(reasonCount))
            {
                flag = true;

                if (parentNode != null) { 
                    SoftKeyFunctionMenuItem menuItem = new SoftKeyFunctionMenuItem("Input Tone", "InputTone", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem));
                }
            }

            if (PathRegularityConfig.HasOneOrMoreInserts(reasonCount))
            {
                flag = true;

                if (parentNode != null) { 
                    SoftKeyFunctionMenuItem menuItem = new SoftKeyFunctionMenuItem("Insert", "InsertInA", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem));

                    if (PathRegularityConfig.HasTwoInserts(reasonCount))
                    {
                        SoftKeyFunctionMenuItem menuItem2 = new SoftKeyFunctionMenuItem("InsertB", "InsertInB", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                        parentNode.AddChild(new FunctionMenuListNode(menuItem2));
                    }
                }
            }

            if (PathRegularityConfig.HasCueInput(reasonCount))
            {
                flag = true;

                if (parentNode != null) { 
                    SoftKeyFunctionMenuItem menuItem = new SoftKeyFunctionMenuItem("Cue", "Cue", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem));
                }
            }

            // The non-short-circuit |= means DeleteOptions always runs. Passing parentNode keeps
            // it in probe mode during a probe; otherwise it nests the backfeed submenu under this
            // path's node.
            flag |= DeleteOptions(parentNode, reasonCount, syncObjectLength, activeKeywords);

            // Attaches the path node only when some function applied, so a path with nothing to
            // offer leaves no empty entry.
            if (nameToken != null && flag)
            {
                nameToken.AddChild(parentNode);
            }

            return flag;
        }

        /// <summary>
        /// Builds a Backfeed Controls submenu of seven backfeed functions under the given path node
        /// when the regularity has backfeed control. A null node means probe only, and the
        /// capability result is returned either way.
        /// </summary>
        private bool DeleteOptions(MenuListNode nameToken, AssignerRegularity reasonCount, int syncObjectLength, string activeKeywords)
        {
            bool flag = false;

            MenuListNode parentNode = null;

            if(nameToken != null)
            {
                parentNode = SaveClient("Backfeed Controls");
            }

            if (PathRegularityConfig.HasBackfeedControl(reasonCount))
            {
                flag = true;

                if (parentNode != null) { 
                    SoftKeyFunctionMenuItem menuItem = new SoftKeyFunctionMenuItem("AutoCue", "AutoCue", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem));

                    SoftKeyFunctionMenuItem menuItem2 = new SoftKeyFunctionMenuItem("BF Cue", "Backfeed.Cue", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem2));

                    SoftKeyFunctionMenuItem menuItem3 = new SoftKeyFunctionMenuItem("BF Solo", "Backfeed.OutputSolo", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem3));

                    SoftKeyFunctionMenuItem menuItem4 = new SoftKeyFunctionMenuItem("BF TB", "Backfeed.Momentary.Talkback", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem4));

                    SoftKeyFunctionMenuItem menuItem5 = new SoftKeyFunctionMenuItem("BF Local TB", "Backfeed.Momentary.LocalTalkback", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem5));

                    SoftKeyFunctionMenuItem menuItem6 = new SoftKeyFunctionMenuItem("BF Tone", "Backfeed.Tone", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem6));

                    SoftKeyFunctionMenuItem menuItem7 = new SoftKeyFunctionMenuItem("BF Ident", "Backfeed.Ident", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(menuItem7));
                }
            }
            if (nameToken != null && flag)
            {
                nameToken.AddChild(parentNode);
            }

            return flag;
        }

        /// <summary>
        /// This node goes first on live-family menus. Its two items use the Paths regularity with
        /// regular 0 and the SelectedPath location, rather than a specific path's regularity and
        /// number.
        /// </summary>
        private MenuListNode NavigateDomain()
        {
            MenuListNode theNode = SaveClient("Selected Path");

            SoftKeyFunctionMenuItem menuItem2 = new SoftKeyFunctionMenuItem("Input B Toggle",
                "SelectedPathSourceBInToggle", AssignerRegularity.Paths, 0, 0, AssignerFunctionLocation.SelectedPath);
            theNode.AddChild(new FunctionMenuListNode(menuItem2));

            var menuItem3 = new SoftKeyFunctionMenuItem("Path Global Recall Safe",
                "SelectedPathSnapshotProtect", AssignerRegularity.Paths, 0, 0, AssignerFunctionLocation.SelectedPath);
            theNode.AddChild(new FunctionMenuListNode(menuItem3));

            return theNode;
        }

        /// <summary>
        /// Adds an Input Select group (Input A, Input B, Input B Toggle) when the regularity has
        /// intercancelling A/B inputs. The capability result is returned even when the node is
        /// null, which keeps DetachPlugin's probe accurate.
        /// </summary>
        private bool GenerateDrive(MenuListNode nameToken, AssignerRegularity reasonCount, int syncObjectLength, string activeKeywords)
        {
            bool flag = false;

            if (PathRegularityConfig.HasIntercancellingABInputs(reasonCount))
            {
                flag = true;

                if (nameToken != null) { 
                    MenuListNode theNode = SaveClient("Input Select");

                    SoftKeyFunctionMenuItem menuItem = new SoftKeyFunctionMenuItem("Input A", "PressHold.SourceAIn", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    theNode.AddChild(new FunctionMenuListNode(menuItem));

                    SoftKeyFunctionMenuItem menuItem2 = new SoftKeyFunctionMenuItem("Input B", "PressHold.SourceBIn", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    theNode.AddChild(new FunctionMenuListNode(menuItem2));

                    SoftKeyFunctionMenuItem menuItem3 = new SoftKeyFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    theNode.AddChild(new FunctionMenuListNode(menuItem3));

                    nameToken.AddChild(theNode);
                }
            }

            return flag;
        }

        /// <summary>
        /// Live-family builder. Its items, in order, are Select Path, the Input Select group, Mute,
        /// the inserts and TB IN. It follows the same probe rule as JoinToolbar, and likewise
        /// attaches its node only when something applied.
        /// </summary>
        private bool DetachPlugin(MenuListNode nameToken, AssignerRegularity reasonCount, int syncObjectLength, string activeKeywords)
        {
            MenuListNode parentNode = null;
            if (nameToken != null)
            {
                parentNode = SaveClient(activeKeywords);
            }

            bool result = false;

            if (PathRegularityConfig.IsLayerablePath(reasonCount))
            {
                result = true;
                if (parentNode != null) { 
                    // Unlike the other items, Select Path uses the SelectedPath location and
                    // passes two extra trailing arguments.
                    SoftKeyFunctionMenuItem child = new SoftKeyFunctionMenuItem("Select Path", "Follow.IsMasterSelectedPath", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.SelectedPath, true, activeKeywords,null, "Select");
                    parentNode.AddChild(new FunctionMenuListNode(child));
                }
            }

            // parentNode is null during a probe, so GenerateDrive then only reports its
            // capability.
            result |= GenerateDrive(parentNode, reasonCount, syncObjectLength, activeKeywords);

            if (PathRegularityConfig.HasMute(reasonCount))
            {
                result = true;
                if (parentNode != null) { 
                    SoftKeyFunctionMenuItem child = new SoftKeyFunctionMenuItem("Mute", "FaderMute", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(child));
                }
            }

            if (PathRegularityConfig.HasOneOrMoreInserts(reasonCount))
            {
                result = true;
                if (parentNode != null) { 
                    // The label is "Insert A" when a second insert exists, so the pair reads A and
                    // B; otherwise it is plain "Insert". JoinToolbar labels the same pair Insert
                    // and InsertB.
                    SoftKeyFunctionMenuItem child = new SoftKeyFunctionMenuItem(PathRegularityConfig.HasTwoInserts(reasonCount) ? "Insert A" : "Insert", "InsertInA", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(child));

                    if (PathRegularityConfig.HasTwoInserts(reasonCount))
                    {
                        SoftKeyFunctionMenuItem child2 = new SoftKeyFunctionMenuItem("Insert B", "InsertInB", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                        parentNode.AddChild(new FunctionMenuListNode(child2));
                    }
                }
            }

            // TB IN is driven by HasTalkbackInject, whereas JoinToolbar's talkback group depends
            // on HasToneIdTbInject.
            if (PathRegularityConfig.HasTalkbackInject(reasonCount))
            {
                result = true;
                if (parentNode != null) { 
                    SoftKeyFunctionMenuItem child = new SoftKeyFunctionMenuItem("TB IN", "MomentaryTalkbackSwitch", reasonCount, syncObjectLength, 0, AssignerFunctionLocation.PathsSendOrPath, true, activeKeywords);
                    parentNode.AddChild(new FunctionMenuListNode(child));
                }
            }

            // Same rule as the other builders: no empty path submenu is attached.
            if (nameToken != null && result)
            {
                nameToken.AddChild(parentNode);
            }

            return result;
        }
    }
}
