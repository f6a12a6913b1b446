/*
 * Builds, once and on demand, the "Quick Controls" menu tree of soft keys for the package editor
 * toolbar. Three static tables map each menu label to the function name its key triggers.
 * AssembleContent walks them to make a Routing branch and a Processing branch, then adds a Path
 * Event key when that option is on. ChangeTemplate is the entry point: under a lock it builds the
 * tree on first use and after that returns the same cached root to every caller.
 */
using System.Collections.Generic;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Package Editor Six Bank Controls Toolbar Provider
    /// </summary>
    internal sealed class PackageEditorToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Label-to-function pairs that become leaf keys placed directly under the Processing
        /// branch, after any sub-branches built from _mapProcessing.
        /// </summary>
        private readonly static Dictionary<string, string> _mapPrimary = new Dictionary<string, string>
                                                                   {{"EQ", "SelectEQ"},
                                                                    {"Dynamics", "SelectDynamics"},
                                                                    {"Pan", "SelectPanner"},
                                                                    {"Time", "SelectAllPassDelay"},
                                                                    {"Insert A", "SelectInsertA"},
                                                                    {"Insert B", "SelectInsertB"},
                                                                    {"Config", "SelectConfig"}};


        /// <summary>
        /// Label-to-function pairs that become leaf keys directly under Routing, added after the
        /// Input and Fader/TB sub-branches.
        /// </summary>
        private readonly static Dictionary<string, string> _mapRoutingSpecial = new Dictionary<string, string>
                                                                         {{"Mute Groups", "SelectMG"},
                                                                          {"VCA", "SelectVCA"},
                                                                          {"Master", "SelectMaster"},
                                                                          {"Stem", "SelectStem"},
                                                                          {"Aux", "SelectAux"}};

        /// <summary>
        /// Each outer key becomes a sub-branch under Routing, and its inner pairs become that
        /// sub-branch's keys. Because this is a static initializer, IsBroadcastFamily is read once
        /// when the type is initialized, so the first Input key is labelled "Input Pages" or
        /// "Input" for as long as the type stays loaded, even though both trigger SelectInput.
        /// </summary>
        private readonly static Dictionary<string, Dictionary<string, string>> _mapRouting =
            new Dictionary<string, Dictionary<string, string>>
 {
                        {"Input", 
                            new Dictionary<string, string> 
                            {
                                {Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput"},
                                {"Mic Gain", "SelectInputAndMicGain"}
                            }
                        },
                        {"Fader/TB", 
                            new Dictionary<string, string> 
                            {
                                {"Fader/TB", "SelectFader"},
                                {"Talkback", "SelectFaderAndTalkback"}
                            }
                        },
 };

        private readonly static Dictionary<string, Dictionary<string, string>> _mapProcessing =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Cached tree root. It stays null until the first ChangeTemplate call builds it and is
        /// only read or written while _syncObj is held.
        /// </summary>
        private MenuListNode _quickControlsRoot;
        private readonly object _syncObj = new object();


        /// <summary>
        /// Initializes a <see cref="PackageEditorToolbarProvider"/>.
        /// </summary>
        public PackageEditorToolbarProvider()
        {
        }


        /// <summary>
        /// Gets the quick controls root.
        /// </summary>
        /// <returns>
        /// The <see cref="MenuListNode"/> for the quick controls root.
        /// </returns>
        public MenuListNode ChangeTemplate()
        {
            // The lock makes threads that arrive together on first use build a single tree, so
            // every caller gets the same root instance.
            lock (_syncObj)
            {
                if (_quickControlsRoot == null)
                {
                    this.AssembleContent();
                }
                return _quickControlsRoot;
            }
        }

        private void AssembleContent()
        {
            if (_quickControlsRoot == null)
            {
                // The root is created before any branch so each finished branch can be attached to
                // it in turn.
                _quickControlsRoot = UpdateVector("Quick Controls");


                var routingBranch = UpdateVector("Routing");

                foreach (var pageItem in _mapRouting)
                {
                    var routingBranchChild = UpdateVector(pageItem.Key);

                    foreach (var item in pageItem.Value)
                    {
                        // Every leaf key in this class uses the same arguments apart from label
                        // and function name: Local regularity, both integers 0, Toolbar location,
                        // false and a null final string.
                        routingBranchChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.Key, item.Value, AssignerRegularity.Local, 0, 0,
                            AssignerFunctionLocation.Toolbar, false, null)));
                    }

                    routingBranch.AddChild(routingBranchChild);
                }

                foreach (var item in _mapRoutingSpecial)
                {
                    routingBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.Key, item.Value, AssignerRegularity.Local, 0, 0,
                            AssignerFunctionLocation.Toolbar, false, null)));
                }

                // The order of AddChild calls fixes the menu order: Routing first, then
                // Processing, then the optional Path Event key.
                _quickControlsRoot.AddChild(routingBranch);

                var processingBranch = UpdateVector("Processing");

                foreach (var pageItem in _mapProcessing)
                {
                    var processingBranchChild = UpdateVector(pageItem.Key);

                    foreach (var item in pageItem.Value)
                    {
                        processingBranchChild.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.Key, item.Value, AssignerRegularity.Local, 0, 0,
                            AssignerFunctionLocation.Toolbar, false, null)));
                    }

                    processingBranch.AddChild(processingBranchChild);
                }

                foreach (var item in _mapPrimary)
                {
                    processingBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.Key, item.Value, AssignerRegularity.Local, 0, 0,
                            AssignerFunctionLocation.Toolbar, false, null)));
                }

                _quickControlsRoot.AddChild(processingBranch);


                // add path events
                if (Options.Options.HasPathEvents)
                {
                    // HasPathEvents is checked only during the first build. Since the root is
                    // cached, a later change to the option does not add or remove this key.
                    _quickControlsRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Path Event Controls", "SelectPathEvents",
                                                         AssignerRegularity.Local, 0, 0, AssignerFunctionLocation.Toolbar, false, null)));
                }
            }
        }
    }
}
