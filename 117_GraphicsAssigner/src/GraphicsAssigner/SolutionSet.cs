namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using AssignerGroups;
    /// <summary>
    /// Class SolutionSet
    /// </summary>
    /// <seealso cref="AssignerGroups.PartitionEventArgs" />
    public class SolutionSet : PartitionEventArgs
    {
        #region Fields

        /// <summary>
        /// The default log source.
        /// </summary>
        protected static readonly SeverityTraceSource colorLength = new SeverityTraceSource("EffectFunctionGroup", true);

        /// <summary>
        /// The slot bank shared by all groups.
        /// </summary>
        private static readonly ConnectionInfo slotBank = new ConnectionInfo();

        /// <summary>
        /// The slot slave controls, one per group position.
        /// </summary>
        private static readonly Dictionary<AspectSite, ActivatorLoader> slotSlaveControls = new Dictionary<AspectSite, ActivatorLoader>();

        /// <summary>
        /// The slot content helper controls, one per group position.
        /// </summary>
        private static readonly Dictionary<AspectSite, EventAssignerControl> slotContentControls = new Dictionary<AspectSite, EventAssignerControl>();

        /// <summary>
        /// The function used when the group has nothing to control.
        /// </summary>
        private static readonly NetworkFunctionId noFunction = new NetworkFunctionId("No Function", AssignerRegularity.NoFunction, 0, 0, AssignerFunctionLocation.Normal);

        /// <summary>
        /// The function name prefixes per effect type.
        /// </summary>
        private static readonly Dictionary<EffectsRackType, string> effectNames = new Dictionary<EffectsRackType, string>();

        /// <summary>
        /// The lock indicator function.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction lockFunction;

        /// <summary>
        /// The slot slave control
        /// </summary>
        private readonly ActivatorLoader slotSlaveControl;

        /// <summary>
        /// The current effects rack slot content event args
        /// </summary>
        private EffectsRackSlotContentValueEventArgs currentSlotContent;

        /// <summary>
        /// The slot slave regular.
        /// </summary>
        private int slotSlaveRegular = -1;

        /// <summary>
        /// The changed event handler
        /// </summary>
        private ImageManager changed;

        /// <summary>
        /// Whether the slot content output is valid
        /// </summary>
        private bool outputValid;

        /// <summary>
        /// The current Effect type.
        /// </summary>
        private readonly EffectsRackType effectType;

        #endregion

        #region constructor/destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionSet" /> class.
        /// </summary>
        /// <param name="effectAssignerFunctionGroupInfo">The effect assigner function group information.</param>
        /// <param name="effectType">Type of the effect.</param>
        /// <param name="lockSlotFunctionName">Name of the lock function.</param>
        public SolutionSet(FunctionGroupId effectAssignerFunctionGroupInfo, EffectsRackType effectType, string lockSlotFunctionName = null)
            : base(effectAssignerFunctionGroupInfo)
        {
            // The type is stored before anything else so the matching rules in DriveControls and
            // DisposeOutline always compare against this group's own effect type.
            this.effectType = effectType;

            // The lock indicator is optional; with a null or empty name no LED function exists and
            // DriveControls skips it.
            if (!string.IsNullOrEmpty(lockSlotFunctionName))
            {
                this.lockFunction = new ReadonlyLedAssignerFunction(lockSlotFunctionName, effectAssignerFunctionGroupInfo.Regularity, effectAssignerFunctionGroupInfo.Regular, effectAssignerFunctionGroupInfo.Index);
            }

            // Groups at the same regularity, regular and index share one slave control and one
            // slot content control through the static dictionaries keyed here.
            AspectSite key = new AspectSite(effectAssignerFunctionGroupInfo.Regularity, effectAssignerFunctionGroupInfo.Regular, effectAssignerFunctionGroupInfo.Index);
            // Only the first group at a position creates the slave control; later groups reuse it,
            // so its identity is fixed by whichever group came first.
            if (!slotSlaveControls.TryGetValue(key, out this.slotSlaveControl))
            {
                this.slotSlaveControl = new ActivatorLoader("EffectSlave", effectAssignerFunctionGroupInfo.Regularity, effectAssignerFunctionGroupInfo.Regular, effectAssignerFunctionGroupInfo.Index);

                slotSlaveControls.Add(key, this.slotSlaveControl);
            }

            // Every group at the position is handed to the shared slave control, including groups
            // that reused an existing one.
            this.slotSlaveControl.SortControl(this);

            EventAssignerControl controller = null;
            bool isNew = false;
            // The slot content control is shared the same way, but each group still subscribes its
            // own handlers below.
            if (!slotContentControls.TryGetValue(key, out controller))
            {
                controller = new EventAssignerControl(effectAssignerFunctionGroupInfo.Name + "_SlotContentHelperCtl", effectAssignerFunctionGroupInfo.Regularity, effectAssignerFunctionGroupInfo.Regular, effectAssignerFunctionGroupInfo.Index);
                isNew = true;
                slotContentControls.Add(key, controller); // Add to the bank to prevent duplicates
            }

            // Handlers are attached for every group, so one slot content change reaches all groups
            // sharing the position.
            controller.DisplayChanged += this.controller_DisplayChanged;
            controller.PrepareChanged += this.controller_PrepareChanged;
            // The control is assigned to the network only once per position; assigning it again
            // for each later group would duplicate the assignment.
            if (isNew)
            {
                // The slot content function is always assigned at index 0 with Early location,
                // whatever index this group has.
                Assigner.TheAssigner.AssignByName(controller, "FXRackSlotContent", effectAssignerFunctionGroupInfo.Regularity, effectAssignerFunctionGroupInfo.Regular, 0, AssignerFunctionLocation.Early);
            }
        }

        #endregion

        #region Event and Delegates

        /// <summary>
        /// Occurs when [changed].
        /// </summary>
        public event ImageManager keywordsMap
        {
            // A lock-free add: if another thread changed the delegate between the read and the
            // exchange, the loop retries with the fresh value, so no subscriber is lost.
            add
            {
                ImageManager h2;
                var h1 = changed;
                do
                {
                    h2 = h1;
                    var h3 = (ImageManager)Delegate.Combine(h2, value);
                    h1 = Interlocked.CompareExchange(ref changed, h3, h2);
                }
                while (h1 != h2);
            }

            // A lock-free remove, retried the same way when the stored delegate changed
            // concurrently.
            remove
            {
                ImageManager h2;
                var h1 = changed;
                do
                {
                    h2 = h1;
                    var h3 = (ImageManager)Delegate.Remove(h2, value);
                    h1 = Interlocked.CompareExchange(ref changed, h3, h2);
                }
                while (h1 != h2);
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the slot bank.
        /// </summary>
        /// <value>The slot bank.</value>
        public static ConnectionInfo ExitToolbox => slotBank;

        /// <summary>
        /// The const used to hold the effect in function name.
        /// </summary>
        public const string parentSyncObject = "EffectIn()";

        /// <summary>
        /// The const used to hold the effect reset function name.
        /// </summary>
        public const string sessionEnabled = "EffectReset()";

        #endregion

        #region Methods

        /// <summary>
        /// Builds the function name matching the effect type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="function">The function.</param>
        /// <returns>Function name.</returns>
        private static string GetEffectFunctionName(EffectsRackType type, string function)
        {
            string name;
            // Types missing from the prefix map fall back to the enum name, so an EffectIn() for
            // such a type becomes its name plus "In".
            if (!SolutionSet.effectNames.TryGetValue(type, out name))
            {
                // The effects rack type is not mapped, use EffectType value as name.
                name = type.ToString();
            }

            return name + function;
        }

        /// <summary>
        /// Probes/Drives the controls.
        /// </summary>
        private void DriveControls()
        {
            // The indicator lights only when slot content exists and its type equals this group's
            // type; null content always gives off.
            bool sendOn = this.currentSlotContent != null && this.currentSlotContent.EffectsRackType == this.effectType;

            if (this.lockFunction != null)
            {
                this.lockFunction.SendToDisplays(sendOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }

            if (sendOn)
            {
                // The slave regular is sent only on a match, and it may still be -1 right after
                // ResetContext.
                this.slotSlaveControl.SendToDisplays(new IntValueEventArgs(this.slotSlaveRegular));
            }

            // The handler is copied first so a concurrent unsubscribe cannot null it between the
            // check and the call.
            var handler = this.changed;
            if (handler != null)
            {
                // Subscribers get both the content and the slave regular, and the content may be
                // null after an invalid output.
                handler(this.currentSlotContent, this.slotSlaveRegular);
            }
        }

        /// <summary>
        /// Controllers the display changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ValueEventArgs" /> instance containing the event data.</param>
        private void controller_DisplayChanged(object sender, ValueEventArgs e)
        {
            // Display values are ignored until PrepareChanged has reported valid output, so stale
            // content is not followed.
            if (this.outputValid)
            {
                // A value of another event type becomes null here, and ResetContext then clears
                // the group as if the output were invalid.
                var ers = e as EffectsRackSlotContentValueEventArgs;
                this.ResetContext(ers);
            }
        }

        /// <summary>
        /// Handles the PrepareChanged event of the slot content control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PrepareEventArgs" /> instance containing the event data.</param>
        private void controller_PrepareChanged(object sender, PrepareEventArgs e)
        {
            // Validity is recorded before any reset so DisplayChanged sees the new state from now
            // on.
            this.outputValid = e.OutputValid == OutputValidity.Valid;

            // We stop controlling if the output is not valid.
            if (!this.outputValid)
            {
                this.ResetContext(null);
            }
        }

        /// <summary>
        /// Updates the reference.
        /// </summary>
        /// <param name="effectsRackSlotContent">Content of the effects rack slot.</param>
        private static void UpdateReference(EffectsRackSlotContentValueEventArgs effectsRackSlotContent)
        {
            // The master and every slave regular of the slot are disconnected in the shared bank
            // before the group takes the new content.
            SolutionSet.slotBank.DisconnectAspect(effectsRackSlotContent.EffectsRackType, effectsRackSlotContent.MasterRegularity, effectsRackSlotContent.MasterRegular);
            foreach (int regular in effectsRackSlotContent.SlaveRegulars)
            {
                SolutionSet.slotBank.DisconnectAspect(effectsRackSlotContent.EffectsRackType, effectsRackSlotContent.SlaveRegularity, regular);
            }
        }

        /// <summary>
        /// Resets the context.
        /// </summary>
        /// <param name="effectsRackSlotContent">Content of the effects rack slot.</param>
        private void ResetContext(EffectsRackSlotContentValueEventArgs effectsRackSlotContent)
        {
            // Null content skips the bank update because there is no slot to disconnect.
            if (effectsRackSlotContent != null)
            {
                UpdateReference(effectsRackSlotContent);
            }

            // Content, slave regular and re-registration change together under the shared lock so
            // function names are never rebuilt from a mix of old and new state.
            lock (GroupSite.handlerDisposed)
            {
                this.currentSlotContent = effectsRackSlotContent;
                // New content always drops any slave selection, so names fall back to master
                // values until RebuildPlugin sets one.
                this.slotSlaveRegular = -1;

                // We've received a new value, so we need to re-register our functions
                this.RegisterQueue();
            }

            // The displays are driven outside the lock after the state is consistent.
            this.DriveControls();
        }

        /// <summary>
        /// Changes the created function names with name of the current effect slot.
        /// </summary>
        /// <param name="originalName">Name of the original function.</param>
        /// <returns>Function with name containing name of the effect slot content, or the no-function placeholder.</returns>
        protected override NetworkFunctionId DisposeOutline(NetworkFunctionId originalName)
        {
            // Only effect group functions are renamed; any other regularity passes through
            // unchanged.
            if (originalName.Regularity != AssignerRegularity.EffectGroup)
            {
                return originalName;
            }

            // No content, None and FXUtility1_Grid all map to the no-function placeholder.
            if (this.currentSlotContent == null || this.currentSlotContent.EffectsRackType == EffectsRackType.None || this.currentSlotContent.EffectsRackType == EffectsRackType.FXUtility1_Grid)
            {
                return noFunction;
            }

            // A group of type None follows any effect type; a typed group gives the placeholder
            // when the slot holds another type.
            if (this.currentSlotContent.EffectsRackType != this.effectType && this.effectType != EffectsRackType.None)
            {
                return noFunction;
            }

            string function;
            if (originalName.Name == parentSyncObject)
            {
                function = GetEffectFunctionName(this.currentSlotContent.EffectsRackType, "In");
            }
            else if (originalName.Name == sessionEnabled)
            {
                function = GetEffectFunctionName(this.currentSlotContent.EffectsRackType, "Reset");
            }
            else
            {
                function = originalName.Name;
            }

            // A slave regular of 0 or more targets the slave; -1 means none is selected and the
            // master is used.
            if (this.slotSlaveRegular >= 0)
            {
                // Use slave values.
                return new NetworkFunctionId(function, this.currentSlotContent.SlaveRegularity, this.slotSlaveRegular, originalName.Index, originalName.Location);
            }

            // Use Master values.
            return new NetworkFunctionId(function, this.currentSlotContent.MasterRegularity, this.currentSlotContent.MasterRegular, originalName.Index, originalName.Location);
        }

        /// <summary>
        /// Sets the slot slave regular.
        /// </summary>
        /// <param name="slotSlaveRegular">The slot slave regular.</param>
        internal void RebuildPlugin(int slotSlaveRegular)
        {
            // A slave selection is ignored while there is no slot content, so the slave regular
            // stays at -1.
            if (this.currentSlotContent != null)
            {
                lock (GroupSite.handlerDisposed)
                {
                    this.slotSlaveRegular = slotSlaveRegular;

                    // We've received a new value, so we need to re-register our functions
                    this.RegisterQueue();
                }

                this.DriveControls();
            }
        }

        /// <summary>
        /// Registers the view and writes the group state.
        /// </summary>
        protected override void RegisterView()
        {
            base.RegisterView();

            // Reads the slot content only when content has been set.
            StringBuilder cont = new StringBuilder();
            if (this.currentSlotContent != null)
            {
                cont.Append(this.currentSlotContent.EffectsRackType.ToString())
                    .Append(", Master ").Append(this.currentSlotContent.MasterRegularity).Append(" ").Append(this.currentSlotContent.MasterRegular)
                    .Append(", Slaves ").Append(this.currentSlotContent.SlaveRegularity);
                foreach (int slot in this.currentSlotContent.SlaveRegulars)
                {
                    cont.Append(" ").Append(slot);
                }
            }

            Console.WriteLine("Group Effect Type: {0}", this.effectType);
            Console.WriteLine("Group's EffectsRack slot's content: {0}", cont);
            Console.WriteLine("Group's current m_slotSlaveRegular: {0}", this.slotSlaveRegular);
        }

        #endregion
    }
}
