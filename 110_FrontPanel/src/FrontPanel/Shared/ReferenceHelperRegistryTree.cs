namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Class Lock Key assigner function.
    /// </summary>
    /// <remarks>
    /// Sets the locking mode on a Function Group.
    /// </remarks>
    public class ReferenceHelperRegistryTree : TemplateStackRegistryTree
    {
        /// <summary>
        /// Shared off value used as the initial state and to force the lock off when it becomes
        /// unusable.
        /// </summary>
        private static readonly BoolValueEventArgs addressHandle = BoolValueEventArgs.False;
        private readonly AutoEventAssignerControl childReason;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceHelperRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The header path.</param>
        /// <param name="cancelInitialized">The header function group.</param>
        /// <param name="parentVersion">The header function logical part of the location.</param>
        /// <param name="childUrl">The header function physical part of the location.</param>
        /// <param name="userDataID">The associated function.</param>
        public ReferenceHelperRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, NetworkFunctionId userDataID)
            : base(ReferenceHelperRegistryTree.addressHandle)
        {
            // The key is labelled "Lock" or "Fader Lock" depending on space.
            this.PrintFunction(
                new ControlTypeRegistryTree(urlList, cancelInitialized, parentVersion, childUrl, new string[] { "Lock", "Fader Lock" }, this),
                new ClientStreamRegistryTree(this, GenericStorageProjectItemType.ExperimentalXboardObsolete),
                new ToolboxOptionsRegistryTree(this));
            this.GenericAssignerFunction.SetBaseColour(LedColourType.Yellow, true);
            // Hidden automatic control that follows the associated function, so the lock key can
            // react when that function's assignment changes.
            this.childReason = new AutoEventAssignerControl("Automatic", AssignerRegularity.WindowCommand, 0, 0);
            this.childReason.DisplayChanged += this.NavigateGroup;
            Assigner.TheAssigner.AssignById(this.childReason, userDataID, userDataID.Location);
        }

        /// <summary>
        /// Validates if the currently assigned function is the specified function.
        /// </summary>
        /// <param name="urlList">The Assigner value event args.</param>
        /// <returns>Returns true if the currently assigned function is as specified, false if not.</returns>
        /// <remarks>
        /// The currently assigned function is parsed to see if it is the specified function. If so, true
        /// is returned, if not then false is returned.
        /// </remarks>
        private bool BatchBuildDisk(RegularityRegularValueEventArgs urlList)
        {
            // A missing or non-regularity value counts as not assigned, which disables the key.
            if (urlList == null)
            {
                return false;
            }

            // Any regularity except all-windows is accepted.
            return urlList.Regularity != AssignerRegularity.AllWindows;
        }

        private void NavigateGroup(object urlList, ValueEventArgs cancelInitialized)
        {
            RegularityRegularValueEventArgs d = cancelInitialized as RegularityRegularValueEventArgs;
            bool e = this.BatchBuildDisk(d);
            if (e)
            {
                this.GenericAssignerFunction.SetInputValidity(InputValidity.AlwaysValid, true);
                this.GenericAssignerFunction.SetOutputValidity(OutputValidity.ShowAll, true);
            }
            else
            {
                // The key is disabled and its state forced to off before it is hidden, so no lock
                // stays active while it cannot be used.
                this.GenericAssignerFunction.SetInputValidity(InputValidity.NeverValid, true);

                // Need to force a disable, InputValidity.NeverValid won't disable it.
                this.ProcessForm(ReferenceHelperRegistryTree.addressHandle, false);
                this.GenericAssignerFunction.SetOutputValidity(OutputValidity.NotUsingStates, true);
            }
        }

        /// <summary>
        /// Update the hardware based on the current Lock Key status
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
