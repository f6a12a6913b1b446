/*
 * Chooses, for each drive table, which function group is extracted into a named package on that
 * table's service. Selection buttons, implemented by ConnectionConverter, set a shared group name.
 * For each table, a SelectionResolver follows a rack slot function and keeps its current id.
 * UpdateServices combines the group name with the rack slot's regularity and regular, or uses the
 * default group when no name is set, no slot id is present or the slot is bypassed. The Insert A
 * and Insert B LEDs decide which rack slot function the resolvers follow.
 */
namespace GraphicsAssigner
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public class ProjectSettings
    {
        #region Static Fields
        public static SeverityTraceSource InsertGroupSelectorTraceSource = new SeverityTraceSource("InsertGroupSelector", true);
        #endregion

        #region Fields
        /// <summary>
        /// Holds one resolver per drive table; each resolver calls back through UpdatePath when its
        /// rack slot id changes.
        /// </summary>
        private readonly Dictionary<DriveTable, SelectionResolver> resolvers;

        /// <summary>
        /// Holds one service per drive table, or null when the function group could not be
        /// attached; null entries are kept and skipped on update.
        /// </summary>
        private readonly Dictionary<DriveTable, DomainService> services;

        /// <summary>
        /// Holds the drive tables in their given order; it is used when every path must be updated.
        /// </summary>
        private readonly DriveTable[] driveTables;

        private readonly string packageName;

        private readonly FunctionGroupId defaultFunctionGroup;

        private bool isInsertAActive;

        private bool isInsertBActive;

        /// <summary>
        /// Stays null until the first selection button press; until then every path gets the
        /// default function group.
        /// </summary>
        private string selectedGroupName;
        #endregion
        #region Constructors and Destructors

        public ProjectSettings(
            IEnumerable<DriveTable> driveTables,
            NetworkFunctionId insertAFunction,
            NetworkFunctionId insertBFunction,
            string functionGroupName,
            string packageName,
            FunctionGroupId defaultFunctionGroup,
            IEnumerable<DockingPaneList> selectionFunctions)
        {
            this.packageName = packageName;
            this.defaultFunctionGroup = defaultFunctionGroup;
            // Enumerates the input once; a drive table given twice makes ToDictionary throw
            // ArgumentException.
            this.driveTables = driveTables.ToArray();
            this.resolvers = this.driveTables.ToDictionary(x => x, x => new SelectionResolver(x, this));
            // Attaches, for each table, the function group that the table's PublishClient derives
            // from the shared name.
            this.services = this.driveTables.ToDictionary(
                x => x,
                x => Singleton<PackageQueue>.Instance.AttachVector(x.PublishClient(functionGroupName)));

            // Only traces a missing service; construction continues and UpdateServices later skips
            // that path.
            foreach (var thatRack in this.services)
            {
                if (thatRack.Value == null)
                {
                    InsertGroupSelectorTraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Failed to find FunctionGroup {0} for Path {1}",
                        functionGroupName,
                        thatRack.Key);
                }
            }

            var activeOpen = new AutoEventAssignerControl(
                "InsertGroupSelector.InsertAActiveCtrl", AssignerRegularity.UserButtonEvent, 0, 0);
            activeOpen.DisplayChanged += this.InsertAActiveChanged;
            var appActive = new AutoEventAssignerControl(
                "InsertGroupSelector.InsertBActiveCtrl", AssignerRegularity.UserButtonEvent, 0, 0);
            appActive.DisplayChanged += this.InsertBActiveChanged;

            Assigner.TheAssigner.AssignById(activeOpen, insertAFunction, insertAFunction.Location);
            Assigner.TheAssigner.AssignById(appActive, insertBFunction, insertBFunction.Location);

            // The selection functions are not stored; each one registers itself through its
            // AssignerFunction base constructor and calls back into this object.
            foreach (var properties in selectionFunctions)
            {
                // ReSharper disable once ObjectCreationAsStatement
                new ConnectionConverter(
                    properties.SelectionFunctionName, properties.EffectFunctionGroup, this);
            }
        }

        #endregion

        #region Event Handlers

        private void InsertAActiveChanged(object sender, ValueEventArgs values)
        {
            var args = values as LedValueEventArgs;
            // Counts a non-LED argument as inactive.
            this.isInsertAActive = args != null && args.LedStatus == LedStatus.On;
            this.AssignRackSlots();
        }

        private void InsertBActiveChanged(object sender, ValueEventArgs values)
        {
            var args = values as LedValueEventArgs;
            this.isInsertBActive = args != null && args.LedStatus == LedStatus.On;
            this.AssignRackSlots();
        }
        #endregion

        #region Methods

        /// <summary>
        /// A new group name affects every path, so all services are updated.
        /// </summary>
        private void SetFunctionGroupName(string code)
        {
            this.selectedGroupName = code;
            this.UpdateServices();
        }

        private void UpdatePath(DriveTable changedPath)
        {
            this.UpdateServices(changedPath);
        }

        private void UpdateServices(DriveTable changedPath = null)
        {
            // Updates one path when a resolver reports a change, or all paths otherwise.
            var paths = changedPath != null ? new[] { changedPath } : this.driveTables;

            foreach (var path in paths)
            {
                var service = this.services[path];
                if (service == null)
                {
                    continue;
                }

                var resolver = this.resolvers[path];
                var rackId = resolver.RackSlotId;
                // Uses the default group when there is no selection, no valid rack slot id, or a
                // bypass regularity on the slot.
                if (this.selectedGroupName == null || rackId == null
                    || rackId.Regularity == AssignerRegularity.BypassFunctionDisable)
                {
                    service.ExtractPackage(this.packageName, this.defaultFunctionGroup);
                }
                else
                {
                    // Builds the group from the selected name and the slot, for example name N on
                    // a slot with regularity R and regular 2 gives FunctionGroupId(N, R, 2, 0).
                    var group = new FunctionGroupId(
                        this.selectedGroupName, rackId.Regularity, rackId.Regular, 0);
                    service.ExtractPackage(this.packageName, group);
                }
            }
        }

        private void AssignRackSlots()
        {
            foreach (var path in this.resolvers)
            {
                NetworkFunctionId slotNameKeyboard;
                // Gives Insert A precedence: with both LEDs on, every resolver follows
                // InsertRackSlotA for its own table's regularity and regular.
                if (this.isInsertAActive || this.isInsertBActive)
                {
                    slotNameKeyboard = new NetworkFunctionId(
                        this.isInsertAActive ? "InsertRackSlotA" : "InsertRackSlotB",
                        path.Key.Regularity,
                        path.Key.Regular,
                        0,
                        AssignerFunctionLocation.Keyboard);
                }
                else
                {
                    // Falls back to ConfigSerializer.queryID when neither insert is active.
                    slotNameKeyboard = ConfigSerializer.queryID;
                }

                // Reassigns each resolver's control; new rack slot values then arrive through its
                // event handlers.
                path.Value.SortPlugin(slotNameKeyboard);
            }
        }

        #endregion

        /// <summary>
        /// Holds the selection function name and the effect function group of one selection button.
        /// </summary>
        public class DockingPaneList
        {
            #region Fields

            private string selectionFunctionName;
            private string effectFunctionGroup;
            #endregion
            #region Constructors and Destructors

            /// <summary>
            /// Initializes a new instance of the <see cref="DockingPaneList"/> class. 
            /// </summary>
            /// <param name="selectionFunctionName">
            /// The FunctionName of the selection function.
            /// </param>
            /// <param name="effectFunctionGroup">
            /// The FunctionGroup of the effect functions.
            /// </param>
            public DockingPaneList(string selectionFunctionName, string effectFunctionGroup)
            {
                this.SelectionFunctionName = selectionFunctionName;
                this.EffectFunctionGroup = effectFunctionGroup;
            }
            #endregion
            #region Public Properties

            /// <summary>
            /// Gets the FunctionName of the selection function.
            /// </summary>
            public string SelectionFunctionName
            {
                get { return this.selectionFunctionName; }
                private set { this.selectionFunctionName = value; }
            }

            /// <summary>
            /// Gets the FunctionGroup of the effect functions.
            /// </summary>
            public string EffectFunctionGroup
            {
                get { return this.effectFunctionGroup; }
                private set { this.effectFunctionGroup = value; }
            }
            #endregion
        }

        /// <summary>
        /// A helper class enabling each path to have its own rack slot.
        /// </summary>
        private class SelectionResolver
        {
            #region Fields

            private readonly ProjectSettings connectionAssigner;

            private readonly DriveTable nodeToken;

            /// <summary>
            /// Starts false, so rack slot values are ignored until PrepareChanged reports a valid
            /// output.
            /// </summary>
            private bool isOutputValid;

            private readonly AutoEventAssignerControl control;

            /// <summary>
            /// Stays null while the output is invalid or the value had the wrong type; a null id
            /// sends this path to the default group.
            /// </summary>
            private EffectsRackSlotIdValueEventArgs rackSlotId;
            #endregion
            #region Constructors and Destructors

            public SelectionResolver(DriveTable nodeToken, ProjectSettings connectionAssigner)
            {
                this.connectionAssigner = connectionAssigner;
                this.nodeToken = nodeToken;
                this.control = new AutoEventAssignerControl(
                    "InsertGroupSelectorRackSlotHelperCtrl", AssignerRegularity.UserButtonEvent, 0, 0);
                // DisplayChanged carries rack slot values and PrepareChanged carries output
                // validity, both from whatever function SortPlugin last assigned.
                this.control.DisplayChanged += this.RackSlotChanged;
                this.control.PrepareChanged += this.OutputValidChanged;
            }
            #endregion
            #region Public Properties

            public EffectsRackSlotIdValueEventArgs RackSlotId
            {
                get { return this.rackSlotId; }
                private set { this.rackSlotId = value; }
            }
            #endregion
            #region Public Methods and Operators

            public void SortPlugin(NetworkFunctionId slot)
            {
                // Assigns the control by id at the rack slot location, at the function's own
                // location.
                Assigner.TheAssigner.AssignById(this.control.Id, AssignerControlLocation.RackSlot, slot, slot.Location);
            }
            #endregion
            #region Methods

            private void RackSlotChanged(object sender, ValueEventArgs values)
            {
                if (this.isOutputValid)
                {
                    // Stores null if the value is not a rack slot id, which makes the path fall
                    // back to the default group.
                    this.SetRackSlotId(values as EffectsRackSlotIdValueEventArgs);
                }
            }

            private void OutputValidChanged(object sender, PrepareEventArgs values)
            {
                // An invalid output clears the stored id at once, so the path falls back to the
                // default group.
                this.isOutputValid = values.OutputValid == OutputValidity.Valid;
                if (!this.isOutputValid)
                {
                    this.SetRackSlotId(null);
                }
            }

            private void SetRackSlotId(EffectsRackSlotIdValueEventArgs rackSlotId)
            {
                this.RackSlotId = rackSlotId;

                // Have connectionAssigner connection up-to-date.
                this.connectionAssigner.UpdatePath(this.nodeToken);
            }
            #endregion
        }

        /// <summary>
        /// Acts as a keyboard button function that sets the owner's selected group name when
        /// pressed; it starts with output NotValid and inverted on/off LED colours.
        /// </summary>
        private class ConnectionConverter : AssignerFunction
        {
            #region Fields

            private readonly string functionGroupName;

            private readonly ProjectSettings owner;
            #endregion
            #region Constructors and Destructors

            public ConnectionConverter(
                string functionName, string functionGroupName, ProjectSettings owner)
                : base(
                    functionName, 
                    AssignerRegularity.KeyboardButtonAction, 
                    0, 
                    0, 
                    DisplayAs.Channel, 
                    null, 
                    InputValidity.Valid, 
                    OutputValidity.NotValid, 
                    DisplayUnits.None, 
                    LedColourType.InvertedOnOff, 
                    true)
            {
                this.functionGroupName = functionGroupName;
                this.owner = owner;
            }
            #endregion
            #region Methods

            protected override void Input(ValueEventArgs e)
            {
                var args = e as SwitchValueEventArgs;
                if (args == null)
                {
                    InsertGroupSelectorTraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "PageSelectionFunction received input of wrong type: {0}",
                        e);
                    return;
                }

                // Both a press and a press acknowledgement select the group; other switch events
                // are ignored, and a repeated press re-applies the same name to every path.
                if (args.SwitchValue == SwitchEventType.ButtonPressed
                    || args.SwitchValue == SwitchEventType.ButtonPressAck)
                {
                    this.owner.SetFunctionGroupName(this.functionGroupName);
                }
            }
            #endregion
        }
    }
}
