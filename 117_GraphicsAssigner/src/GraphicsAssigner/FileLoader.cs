/*
 * Switches the function group that each EmulatorDesigner path registers under one context, based
 * on three inputs: the effect group a soft key last selected, the rack slot id that path's helper
 * control reports, and whether the insert A or insert B LED is lit. The constructor resolves one
 * group and one RackSlotHelper per path, wires two LED display controls to the insert functions,
 * and creates a PageSelectionFunction for each DiskLayout. Insert LED changes reassign every
 * helper's control. Helper output changes and soft key presses flow through UpdatePath or
 * SelectEffectGroup into UpdateGroups, which picks the group to register for the context.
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
    public class FileLoader
    {
        #region Static Members
        public static SeverityTraceSource childHandler = new SeverityTraceSource("InsertGroupSelector", true);

        /// <summary>
        ///     Units for selection and effect.
        /// </summary>
        public class DiskLayout
        {
            public DiskLayout(string selectionFunctionName, string effectFunctionGroup)
            {
                SelectionFunctionName = selectionFunctionName;
                EffectFunctionGroup = effectFunctionGroup;
            }

            public string SelectionFunctionName { get; private set; }
            public string EffectFunctionGroup { get; private set; }
        }
        #endregion

        #region Private/Protected Member Variables
        /// <summary>
        /// One helper per path, keyed by the same EmulatorDesigner instances as groups, so
        /// UpdateGroups can index both dictionaries with any entry of paths.
        /// </summary>
        private readonly Dictionary<EmulatorDesigner, RackSlotHelper> rackSlotHelpers;
        /// <summary>
        /// A value is null when the named group was not found; such paths are logged in the
        /// constructor and skipped by UpdateGroups.
        /// </summary>
        private readonly Dictionary<EmulatorDesigner, ComponentSet> groups;
        private readonly EmulatorDesigner[] paths;
        private readonly string contextName;
        private readonly FunctionGroupId defaultGroupId;

        /// <summary>
        /// Latest insert LED states; only a Green LED counts as active.
        /// </summary>
        private bool insertAActive;
        private bool insertBActive;
        /// <summary>
        /// Null until a soft key selects an effect group, and while it is null every path gets
        /// defaultGroupId.
        /// </summary>
        private string effectGroupName;
        #endregion

        #region Constructors
        /// <summary>
        ///     new instance of a FileLoader
        /// </summary>
        public FileLoader(IEnumerable<EmulatorDesigner> paths, NetworkFunctionId insertAFunction,
			NetworkFunctionId insertBFunction, string groupName, string contextName, FunctionGroupId defaultGroupId, IEnumerable<DiskLayout> selections)
		{
			{
				this.contextName = contextName;
				this.defaultGroupId = defaultGroupId;
				// Copied to an array so both dictionaries below are built from one fixed set of
				// keys.
				this.paths = paths.ToArray();
				// Helper controls are only assigned to a function in UpdateRackSlotAssignments,
				// which runs when either insert display handler fires.
				rackSlotHelpers = this.paths.ToDictionary(path => path, path => new RackSlotHelper(path, this));

                groups = this.paths.ToDictionary(path => path,
                    path => Singleton<ToolbarStack>.Instance.UncheckWindow(path.SearchServer(groupName)));

                foreach (var emulatorDesigner in groups)
                {
                    if (emulatorDesigner.Value == null)
                    {
                        childHandler.TraceEvent(TraceEventType.Error, 0,
                            "Failed to find FunctionGroup {0} for Path {1}", groupName, emulatorDesigner.Key);
                    }
                }
				AutoEventAssignerControl insertAControl;
				AutoEventAssignerControl insertBControl;
				insertAControl = new AutoEventAssignerControl("InsertGroupSelector.InsertAActiveCtrl", AssignerRegularity.ValueDisplay);
				insertAControl.DisplayChanged += HandleInsertADisplay;

				insertBControl = new AutoEventAssignerControl("InsertGroupSelector.InsertBActiveCtrl", AssignerRegularity.ValueDisplay);
				insertBControl.DisplayChanged += HandleInsertBDisplay;

				Assigner.TheAssigner.AssignById(insertAControl, insertAFunction, insertAFunction.Location);
				Assigner.TheAssigner.AssignById(insertBControl, insertBFunction, insertBFunction.Location);
				foreach (var selection in selections)
				{
					// One soft key function per layout; pressing it calls SelectEffectGroup with
					// that layout's EffectFunctionGroup.
					new PageSelectionFunction(selection.SelectionFunctionName, selection.EffectFunctionGroup, this);
				}
			}
        }
        #endregion

        #region Methods - Private/Protected
        private void SelectEffectGroup(string name)
        {
            effectGroupName = name;
            // Reapplies the context to every path, because the effect group name is shared by all
            // of them.
            UpdateGroups();
        }

        private void UpdatePath(EmulatorDesigner path)
        {
            // Only the path whose slot id changed is refreshed.
            UpdateGroups(path);
        }

        /// <summary>
        /// A null path means every path is refreshed.
        /// </summary>
        private void UpdateGroups(EmulatorDesigner path = null)
        {
            IEnumerable<EmulatorDesigner> e;
            if (path != null)
            {
                e = new[] { path };
            }
            else
            {
                e = paths;
            }
            foreach (var emulatorDesigner in e)
            {
                var group = groups[emulatorDesigner];
                if (group == null) continue;
                var helper = rackSlotHelpers[emulatorDesigner];
                var slotIdValueEventArgs = helper.RackSlotId;
                // Falls back to defaultGroupId when no effect group has been chosen, the helper
                // holds no slot id (invalid output or a value of another type), or the slot id's
                // regularity is None. Example: effectGroupName "Reverb" with a slot id of
                // regularity R and regular 3 registers FunctionGroupId("Reverb", R, 3).
                if (effectGroupName == null || slotIdValueEventArgs == null || slotIdValueEventArgs.Regularity == AssignerRegularity.None)
                {
                    group.RegisterContext(contextName, defaultGroupId);
                }
                else
                {
                    group.RegisterContext(contextName,
                        new FunctionGroupId(effectGroupName, slotIdValueEventArgs.Regularity, slotIdValueEventArgs.Regular));
                }
            }
        }

        private void HandleInsertADisplay(object sender, ValueEventArgs e)
        {
            var pageValueEventArgs = e as LedValueEventArgs;
            // Any value that is not an LedValueEventArgs, or whose status is not Green, counts as
            // inactive.
            insertAActive = pageValueEventArgs != null && (pageValueEventArgs.LedStatus == LedStatus.Green);
            UpdateRackSlotAssignments();
        }

        private void HandleInsertBDisplay(object sender, ValueEventArgs e)
        {
            var pageValueEventArgs = e as LedValueEventArgs;
            insertBActive = pageValueEventArgs != null && pageValueEventArgs.LedStatus == LedStatus.Green;
            UpdateRackSlotAssignments();
        }

        private void UpdateRackSlotAssignments()
        {
            foreach (var rackSlotHelper in rackSlotHelpers)
            {
                NetworkFunctionId networkFunctionId;
                // Insert A wins when both are lit. Example: A off and B Green gives
                // "InsertRackSlotB" with the path's own Regularity and Regular, index 0, in the
                // Options location.
                if (insertAActive || insertBActive)
                {
                    var optionsName = insertAActive ? "InsertRackSlotA" : "InsertRackSlotB";
                    networkFunctionId = new NetworkFunctionId(optionsName, rackSlotHelper.Key.Regularity, rackSlotHelper.Key.Regular, 0, AssignerFunctionLocation.Options);
                }
                else
                {
                    // With neither insert active, every helper is assigned to
                    // SelectionQueue.childHandler.
                    networkFunctionId = SelectionQueue.childHandler;
                }

                rackSlotHelper.Value.Assign(networkFunctionId);
            }
        }

        #endregion

        #region Private/Protected Classes
        /// <summary>
        /// Tracks the rack slot id reported to one path's control and asks the owner to refresh
        /// that path whenever the id is set or cleared.
        /// </summary>
        private class RackSlotHelper
        {
            #region Private/Protected Member Variables
            private readonly FileLoader owner;
            private readonly EmulatorDesigner path;
            /// <summary>
            /// Set by prepare events; display values are ignored unless the latest prepare reported
            /// Good output, including before any prepare has arrived.
            /// </summary>
            private bool outputValid;
            private readonly AutoEventAssignerControl control;
            private EffectsRackSlotIdValueEventArgs rackSlotId;

            #endregion

            #region Constructors
            /// <summary>
            ///     new instance of a RackSlotHelper
            /// </summary>
            public RackSlotHelper(EmulatorDesigner path, FileLoader owner)
            {
                this.owner = owner;
                this.path = path;
                control = new AutoEventAssignerControl("InsertGroupSelectorRackSlotHelperCtrl", AssignerRegularity.ValueDisplay);
                control.DisplayChanged += HandleDisplayChanged;
                control.PrepareChanged += HandlePrepareChanged;
            }
            #endregion

            #region Properties - Public
            public EffectsRackSlotIdValueEventArgs RackSlotId
            {
                get { return rackSlotId; }
                private set { rackSlotId = value; }
            }
            #endregion

            #region Methods - Public
            public void Assign(NetworkFunctionId functionId)
            {
                Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.ContainerControl, functionId,
                    functionId.Location);
            }
            #endregion

            #region Methods - Private/Protected
            private void HandleDisplayChanged(object sender, ValueEventArgs e)
            {
                if (outputValid)
                {
                    // A value of another type becomes null through the cast, which sends the path
                    // back to the default group.
                    SetRackSlotId(e as EffectsRackSlotIdValueEventArgs);
                }
            }

            private void HandlePrepareChanged(object sender, PrepareEventArgs e)
            {
                outputValid = e.OutputValid == OutputValidity.Good;
                // Clearing the id on invalid output makes UpdateGroups register the default group
                // for this path.
                if (!outputValid)
                {
                    SetRackSlotId();
                }
            }

            private void SetRackSlotId(EffectsRackSlotIdValueEventArgs slotId = null)
            {
                RackSlotId = slotId;
                // Every set, even one that repeats the current value, refreshes this path.
                owner.UpdatePath(path);
            }
            #endregion
        }

        /// <summary>
        /// Selects the effect group when its soft key is pressed.
        /// </summary>
        private class PageSelectionFunction : AssignerFunction
		{
			#region Private/Protected Member Variables
			private readonly string effectGroupName;
			private readonly FileLoader owner;
			#endregion

			#region Constructors
			public PageSelectionFunction(string name, string effectGroupName, FileLoader owner)
				: base(name, AssignerRegularity.SoftKeySelect, 0, 0, DisplayAs.Default, null)
			{
				this.effectGroupName = effectGroupName;
                this.owner = owner;
			}
			#endregion

            #region Methods - Protected
            protected override void Input(ValueEventArgs e)
            {
                var switchValueEventArgs = e as SwitchValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    childHandler.TraceEvent(TraceEventType.Error, 0, "PageSelectionFunction received input of wrong type: {0}", e);
                    return;
                }

                // Only Max and Tend select the group; every other switch value is ignored.
                if (switchValueEventArgs.SwitchValue == SwitchEventType.Max ||
                    switchValueEventArgs.SwitchValue == SwitchEventType.Tend)
                {
                    owner.SelectEffectGroup(effectGroupName);
                }
            }
            #endregion
        }
        #endregion
	}
}
