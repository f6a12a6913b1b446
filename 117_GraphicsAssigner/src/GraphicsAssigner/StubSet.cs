/*
 * Picks a function group for each aspect from the rack slot that the aspect's helper control
 * reports, plus a model path supplied by a subclass. Two insert switches, A and an optional B,
 * decide where every helper control is assigned. When exactly one switch is lit, each helper
 * follows that insert's rack slot function for its own aspect. Rack slot changes flow from each
 * RackSlotHelper through CleanAddin back into AttachNode, which calls ListDeployment on that
 * aspect's group. StubSettings supplies the model path from page selection functions and re-runs
 * AttachNode for every aspect whenever a selection arrives.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public abstract class StubSet
    {
        /// <summary>
        /// Returns the model path used to build an aspect's function group. A null result makes
        /// AttachNode fall back to the default function group.
        /// </summary>
        protected abstract string SortReference(AspectSite nextPropStore);
        /// <summary>
        /// Called by an aspect's RackSlotHelper each time its stored rack slot changes, including
        /// when it is cleared to null because output became invalid.
        /// </summary>
        protected abstract void CleanAddin(AspectSite nextPropStore, EffectsRackSlotIdValueEventArgs syncObjectCache);

        /// <summary>
        /// Shared trace source, also used by PageSelectionFunction. Parameters named nextPropStore
        /// in this class hide it inside their methods.
        /// </summary>
        public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("InsertGroupSelector", true);
        private readonly Dictionary<AspectSite, RackSlotHelper> rackSlotHelpers;
        /// <summary>
        /// A value is null when AllocatePlugin found no group for that aspect. AttachNode skips
        /// those aspects instead of failing.
        /// </summary>
        private readonly Dictionary<AspectSite, PartitionEventArgs> functionGroups;
        private readonly AspectSite[] aspects;

        private readonly string functionName;
        private readonly FunctionGroupId defaultFunctionGroup;
        /// <summary>
        /// These flags are set only by the insert switch LED callbacks and are read together, so
        /// one switch's state is kept while the other changes.
        /// </summary>
        private bool insertAActive = false;
        private bool insertBActive = false;

        protected StubSet(AspectSite[] aspects, NetworkFunctionId insertAFunction, NetworkFunctionId insertBFunction, string groupName, string functionName, FunctionGroupId defaultFunctionGroup)
        {

            this.functionName = functionName;
            this.defaultFunctionGroup = defaultFunctionGroup;

            this.aspects = aspects;

            this.rackSlotHelpers = this.aspects.ToDictionary(p => p, p => new RackSlotHelper(p, this));

            // Each aspect gets its own group, looked up from the path that DeployIcon builds from
            // groupName. A failed lookup is only logged, so construction still succeeds.
            this.functionGroups = this.aspects.ToDictionary(p => p, p => Singleton<GroupSite>.Instance.AllocatePlugin(p.DeployIcon(groupName)));
            foreach (var kvp in this.functionGroups)
            {
                if (kvp.Value == null)
                {
                    nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0} for Path {1} {2}.", groupName, kvp.Key.Regularity, kvp.Key.Regular);
                }
            }

            // Wire up the switcher.
            {
                AutoEventAssignerControl flagCtrl = new AutoEventAssignerControl("InsertGroupSelector.InsertAActiveCtrl", AssignerRegularity.StripEncoderPath, 0, 0);
                flagCtrl.DisplayChanged += OnInsertADisplayChanged;
                Assigner.TheAssigner.AssignById(flagCtrl, insertAFunction, insertAFunction.Location);

                // Wire up the second feeder switch controller if there is enough configuration.
                if (insertBFunction != null)
                {
                    AutoEventAssignerControl flag2Ctrl = new AutoEventAssignerControl("InsertGroupSelector.InsertBActiveCtrl", AssignerRegularity.StripEncoderPath, 0, 0);
                    flag2Ctrl.DisplayChanged += OnInsertBDisplayChanged;
                    Assigner.TheAssigner.AssignById(flag2Ctrl, insertBFunction, insertBFunction.Location);
                }
            }
        }

        /// <summary>
        /// With no argument every aspect is refreshed; with an aspect only that one is. A missing
        /// key in either dictionary throws, so only aspects passed to the constructor are valid.
        /// </summary>
        protected void AttachNode(AspectSite nextPropStore = null)
        {
            IEnumerable<AspectSite> selected = nextPropStore == null ? aspects : new[] {nextPropStore};
            foreach (AspectSite aspect in selected)
            {
                var functions = functionGroups[aspect];
                if (functions != null)
                {
                    // use the last known rack slot for this aspect to pick the function group
                    var rackSlot = rackSlotHelpers[aspect].RackSlotId;
                    // A rack slot is used only when it exists and its Regularity is not the zero
                    // value. Otherwise the aspect gets the default group.
                    if (rackSlot != null && rackSlot.Regularity != 0)
                    {
                        var modelPath = SortReference(aspect);
                        if (modelPath != null)
                        {
                            // For example, model path "P" with rack slot Regularity R and Regular
                            // 3 deploys FunctionGroupId("P", R, 3, 0). The continue skips the
                            // default deployment below.
                            functions.ListDeployment(functionName, new FunctionGroupId(modelPath, rackSlot.Regularity, rackSlot.Regular, 0));
                            continue;
                        }
                    }
                    functions.ListDeployment(functionName, defaultFunctionGroup);
                }
            }
        }

        private void OnInsertADisplayChanged(object sender, ValueEventArgs e)
        {
            var val = e as LedValueEventArgs;
            // Any event that is not an LED value, or any status other than ActiveSolid, counts as
            // inactive.
            insertAActive = val != null && val.LedStatus == LedStatus.ActiveSolid;
            UpdateRackSlotAssignments();
        }

        private void OnInsertBDisplayChanged(object sender, ValueEventArgs e)
        {
            var val = e as LedValueEventArgs;
            insertBActive = val != null && val.LedStatus == LedStatus.ActiveSolid;
            UpdateRackSlotAssignments();
        }

        private void UpdateRackSlotAssignments()
        {
            foreach (var kvp in rackSlotHelpers)
            {
                NetworkFunctionId functionId;
                // Exactly one active switch selects its rack slot function. For example, A on and
                // B off gives "InsertRackSlotA" with the aspect's Regularity and Regular. Both on
                // or both off assigns ServerDesigner.wrapperDisposed instead.
                if (insertAActive ^ insertBActive)
                {
                    functionId = new NetworkFunctionId(insertAActive ? "InsertRackSlotA" : "InsertRackSlotB", kvp.Key.Regularity, kvp.Key.Regular, 0, AssignerFunctionLocation.ServerDesigner);
                }
                else
                {
                    functionId = ServerDesigner.wrapperDisposed;
                }
                kvp.Value.AssignTo(functionId);
            }
        }

        /// <summary>
        /// Holds one control per aspect and remembers the last rack slot it displayed. The owner's
        /// CleanAddin hears about every change.
        /// </summary>
        private class RackSlotHelper
        {
            private readonly StubSet owner;
            private readonly AspectSite aspect;
            private bool outputValid;
            private readonly PRIRORA.AssignerLib.AutoEventAssignerControl control;
            public PRIRORA.NetworkTypes.EffectsRackSlotIdValueEventArgs RackSlotId { get; private set; }

            public RackSlotHelper(AspectSite aspect, StubSet owner)
            {
                this.owner = owner;
                this.aspect = aspect;
                control = new PRIRORA.AssignerLib.AutoEventAssignerControl("InsertGroupSelectorRackSlotHelperCtrl", AssignerRegularity.StripEncoderPath, 0, 0);
                control.DisplayChanged += OnDisplayChanged;
                control.PrepareChanged += OnPrepareChanged;
            }

            public void AssignTo(NetworkFunctionId functionId)
            {
                Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.ServerLayout, functionId, functionId.Location);
            }

            private void OnDisplayChanged(object sender, ValueEventArgs e)
            {
                // Display values are ignored while output is not valid. A valid event that is not
                // a rack slot type stores null.
                if (outputValid)
                {
                    UpdateRackSlot(e as EffectsRackSlotIdValueEventArgs);
                }
            }

            private void OnPrepareChanged(object sender, PrepareEventArgs e)
            {
                // Losing validity clears the stored rack slot at once, so AttachNode falls back to
                // the default group for this aspect.
                this.outputValid = e.OutputValid == OutputValidity.Valid;
                if (!this.outputValid)
                {
                    UpdateRackSlot(null);
                }
            }

            private void UpdateRackSlot(EffectsRackSlotIdValueEventArgs rackSlot)
            {
                RackSlotId = rackSlot;
                this.owner.CleanAddin(aspect, rackSlot);
            }
        }
    }

    /// <summary>
    /// Uses one model path for all aspects. It stays null until a page selection arrives, so until
    /// then AttachNode deploys only the default group.
    /// </summary>
    public class StubSettings : StubSet
    {
        private string modelPath;

        public StubSettings(AspectSite[] aspects, NetworkFunctionId insertAFunction, NetworkFunctionId insertBFunction, string groupName, string functionName, FunctionGroupId defaultFunctionGroup, IEnumerable<NodeStack> selections) : base(aspects, insertAFunction, insertBFunction, groupName, functionName, defaultFunctionGroup)
        {
            foreach (NodeStack kvp in selections)
            {
                // Each selection builds a function that calls SelectModelPath with that
                // selection's effect function group when it receives a select switch value.
                new PageSelectionFunction(kvp.SelectionFunctionName, kvp.EffectFunctionGroup, this);
            }
        }

        private void SelectModelPath(string path)
        {
            // The path is stored before AttachNode runs because SortReference reads it for every
            // aspect.
            modelPath = path;
            AttachNode();
        }

        protected override string SortReference(AspectSite nextPropStore)
        {
            return modelPath;
        }

        /// <summary>
        /// Only the aspect whose rack slot changed is refreshed, and the current shared model path
        /// is reused.
        /// </summary>
        protected override void CleanAddin(AspectSite nextPropStore, EffectsRackSlotIdValueEventArgs syncObjectCache)
        {
            AttachNode(nextPropStore);
        }

        private class PageSelectionFunction : AssignerFunction
        {
            private readonly string effectFunctionGroup;
            private readonly StubSettings owner;

            public PageSelectionFunction(string name, string effectFunctionGroup, StubSettings owner)
                : base(name, AssignerRegularity.StripEncoderLabelGroup, 0, 0, DisplayAs.Normal, null, InputValidity.Always, OutputValidity.NotValid, DisplayUnits.None, LedColourType.Green, true)
            {
                this.effectFunctionGroup = effectFunctionGroup;
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var switchValEventArgs = e as SwitchValueEventArgs;
                if (switchValEventArgs == null)
                {
                    StubSet.nextPropStore.TraceEvent(TraceEventType.Error, 0, "PageSelectionFunction received input of wrong type: {0}", e);
                    return;
                }

				// Only these two select switch values change the model path. Other switch values
				// are ignored without logging.
				if (switchValEventArgs.SwitchValue == SwitchEventType.SelectLatching || switchValEventArgs.SwitchValue == SwitchEventType.SelectActiveLow)
				{
					owner.SelectModelPath(effectFunctionGroup);
				}
            }
        }

        /// <summary>
        /// Pairs the name of a selection function with the effect function group path that it
        /// selects.
        /// </summary>
        public class NodeStack
        {
            private string selectionFunctionName;
            private string effectFunctionGroup;

            public NodeStack(string selectionFunctionName, string effectFunctionGroup)
            {
                SelectionFunctionName = selectionFunctionName;
                EffectFunctionGroup = effectFunctionGroup;
            }

            public string SelectionFunctionName
            {
                get
                {
                    return selectionFunctionName;
                }
                private set
                {
                    selectionFunctionName = value;
                }
            }
            public string EffectFunctionGroup
            {
                get
                {
                    return effectFunctionGroup;
                }
                private set
                {
                    effectFunctionGroup = value;
                }
            }
        }
    }
}
