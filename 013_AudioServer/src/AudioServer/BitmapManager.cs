/*
 * Keeps a block's path-live routing settings on its parent StreamSet: one set of source tag ids,
 * four source-path selectors and twelve destination-path selectors. When built with a partner
 * config, it adds three "use global" switches and enrols itself with that partner. Each getter
 * then returns the partner's values instead of its own while the matching switch is on. Each
 * switch callback asks the parent's PathLiveLogic to refresh, then forwards to every enrolled
 * manager, which repeats the refresh only if its own switch is on.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
    class BitmapManager
    {
        public const int availableTags = 4;
        public const int sharedTags = 12;
        readonly StreamSet parent;
        readonly SymbolType storeCount;
        readonly ActivatorLoader totalID;
        readonly ActivatorLoader totalWrapper;
        readonly ActivatorLoader totalFunction;
        readonly BitmapManager pathLiveConfig;
        readonly Dictionary<int, EditorSet> ganags = new Dictionary<int, EditorSet>();
        readonly Dictionary<int, ServerStack> destGans = new Dictionary<int, ServerStack>();
        readonly List<BitmapManager> bitmapManagers = new List<BitmapManager>();
        /// <summary>
        /// Choices offered to each source selector are the entries of PathStack.ReplaceVector
        /// followed by ProcessEventArgs.manager.Regularity. messengerManager is built the same way
        /// from PathStack.ExtractSolution for the destination selectors.
        /// </summary>
        static readonly AssignerRegularity[] options = PathStack.ReplaceVector.Concat<AssignerRegularity>(new[] { ProcessEventArgs.manager.Regularity }).ToArray();
        static readonly AssignerRegularity[] messengerManager = PathStack.ExtractSolution.Concat<AssignerRegularity>(new[] { ProcessEventArgs.manager.Regularity }).ToArray();
        static readonly string[] manager = { "Glbl", "Use Path Live Global" };
        static readonly string[] controlRegister = { "Glbl", "Use Path Live Global" };
        static readonly string[] processorObject = { "Glbl", "Use Path Live Global" };

        public BitmapManager(StreamSet parent, BitmapManager pathLiveConfig)
        {
            this.parent = parent;
            this.pathLiveConfig = pathLiveConfig;
            // The tag-set function is created, kept and stored in one step with id 0. The
            // selectors below use ids 1 to 4 and 1 to 12, keyed by that same number in their
            // dictionaries.
            parent.StoreFunction(storeCount = new SymbolType("PathLiveSourceRoutingTags", parent.Regularity, parent.Regular, 0, this));
            NetManager.Instance.GlobalTagsRegistry.TagDeregistered += UpdateRxProcessor;

            for (int i = 1; i <= 4; i++)
            {
                EditorSet sourcePath = new EditorSet("PathLiveSourcePath", parent.Regularity, parent.Regular, i, this, options);
                ganags[i] = sourcePath;
                parent.StoreFunction(sourcePath);
            }

            for (int i = 1; i <= sharedTags; i++)
            {
                ServerStack destPath = new ServerStack("PathLiveDestPath", parent.Regularity, parent.Regular, i, this, messengerManager);
                destGans[i] = destPath;
                parent.StoreFunction(destPath);
            }

            // Without a partner, the three switch fields stay null, so every ?. test below reads
            // as false and the getters use this instance's own values.
            if (pathLiveConfig != null)
            {
                parent.StoreFunction(totalID = new ActivatorLoader("PathLiveUseGlobalSourceTags", parent.Regularity, parent.Regular, 0, manager, this, ExtractControl));
                parent.StoreFunction(totalWrapper = new ActivatorLoader("PathLiveUseGlobalSourcePaths", parent.Regularity, parent.Regular, 0, controlRegister, this, ConnectPath));
                parent.StoreFunction(totalFunction = new ActivatorLoader("PathLiveUseGlobalDestPaths", parent.Regularity, parent.Regular, 0, processorObject, this, SearchVector));
                pathLiveConfig.InsertControl(this);
            }
        }

        #region Public methods and properties

        public AutoSection ExitPackage => parent.AutoSection;

        public void InsertControl(BitmapManager referenceStore)
        {
            bitmapManagers.Add(referenceStore);
        }

        void UpdateRxProcessor(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            //Remove the tagID from stored sources.
            int id = e.Item.Uid;
            // The current set is not edited in place; a copy without the id is submitted through
            // SetValue, and nothing is sent if the id is absent. Example: {3, 7} with tag 7
            // deregistered becomes {3}.
            HashSet<int> sources = storeCount.ShowRegistry;
            if (sources.Contains(id))
            {
                HashSet<int> newSources = new HashSet<int>(sources);
                newSources.Remove(id);
                storeCount.SetValue(new IntHashSetValueEventArgs(newSources));
            }
        }

        /// <summary>
        /// This is the callback of the source-tag switch. It refreshes this parent's PathLiveLogic,
        /// then calls EditSymbol on each enrolled manager, which reruns its own ExtractControl only
        /// if its switch follows the partner. ConnectPath and SearchVector do the same for source
        /// and destination paths.
        /// </summary>
        public void ExtractControl()
        {
            if (parent.PathLiveLogic != null)
            {
                parent.PathLiveLogic.UncheckBitmap();
            }

            foreach (var instance in bitmapManagers)
            {
                instance.EditSymbol();
            }
        }

        public void ConnectPath()
        {
            if (parent.PathLiveLogic != null)
            {
                parent.PathLiveLogic.CloseBookmark();
            }

            foreach (var instance in bitmapManagers)
            {
                instance.DeploySymbol();
            }
        }

        public void SearchVector()
        {
            if (parent.PathLiveLogic != null)
            {
                parent.PathLiveLogic.ShowBitmap();
            }

            foreach (var instance in bitmapManagers)
            {
                instance.DetachAction();
            }
        }

        public void EditSymbol()
        {
            if (totalID?.CurrentBoolValue.BoolValue ?? false)
            {
                ExtractControl();
            }
        }

        public void DeploySymbol()
        {
            if (totalWrapper?.CurrentBoolValue.BoolValue ?? false)
            {
                ConnectPath();
            }
        }

        public void DetachAction()
        {
            if (totalFunction?.CurrentBoolValue.BoolValue ?? false)
            {
                SearchVector();
            }
        }

        /// <summary>
        /// Pairs are listed in the dictionary's enumeration order. Any selector whose current
        /// Regularity equals EmulatorList.manager.Regularity is skipped, so an empty dictionary or
        /// an all-skipped one gives an empty list.
        /// </summary>
        static List<RegularAndRegularity> DisconnectFunction<T>(Dictionary<int, T> d) where T : ProcessEventArgs
        {
            List<RegularAndRegularity> functionRegister = new List<RegularAndRegularity>();
            foreach (T function in d.Values)
            {
                RegularityRegularValueEventArgs args = function.CurrentRegularityRegularValue;
                if (args.Regularity != EmulatorList.manager.Regularity)
                {
                    functionRegister.Add(new RegularAndRegularity(args.Regularity, args.Regular));
                }
            }

            return functionRegister;
        }

        public HashSet<int> CheckEmulator()
        {
            // ?? binds tighter than ?:, so this reads (switch ?? false) ? pathLiveConfig : this.
            // With the switch on, the partner's tag set is returned; with it off or absent, this
            // manager's own. ToggleDirectory and AddTemplate choose the selectors the same way.
            return (totalID?.CurrentBoolValue.BoolValue ?? false ? pathLiveConfig : this).storeCount.ShowRegistry;
        }

        public List<RegularAndRegularity> ToggleDirectory()
        {
            return DisconnectFunction((totalWrapper?.CurrentBoolValue.BoolValue ?? false ? pathLiveConfig : this).ganags);
        }

        public List<RegularAndRegularity> AddTemplate()
        {
            return DisconnectFunction((totalFunction?.CurrentBoolValue.BoolValue ?? false ? pathLiveConfig : this).destGans);
        }

        #endregion
    }
}
