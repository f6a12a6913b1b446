namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    ///     Provides an interface class for creating functions used by button switch managers.
    /// </summary>
    internal class ConfigCollectionMethodTree : AssignerFunction
    {
        /// <summary>
        ///     The parent button switch manager group.
        /// </summary>
        private readonly ProjectOptionsMethodTree parent;

        /// <summary>
        ///     The saved function args for use on re-prepare.
        /// </summary>
        private PrepareEventArgs savedPrepareArgs;

        /// <summary>
        ///     Initializes a new instance of the ButtonSwitchFunction class with the specified aliases, function identifier and
        ///     index.
        /// </summary>
        /// <param name="functionId">
        ///     The function id.
        /// </param>
        /// <param name="parent">
        ///     The parent button switch manager group.
        /// </param>
        public ConfigCollectionMethodTree(FunctionId functionId, ProjectOptionsMethodTree parent)
            : base(
                functionId,
                DisplayAs.Tile,
                null,
                InputValidity.On,
                OutputValidity.On,
                DisplayUnits.Local,
                LedColourType.Colour,
                true)
        {
            this.parent = parent;
        }

        /// <summary>
        ///     The prepare override to re-send saved image in case of change of assignments
        /// </summary>
        /// <param name="prepareArgs">The prepare options</param>
        public void UnregisterDisk(PrepareEventArgs prepareArgs)
        {
            // Save args
            this.savedPrepareArgs = prepareArgs.Clone() as PrepareEventArgs;
            // The prepare is run again at once so the saved arguments reach the displays.
            PrepareAgain();
        }

        /// <summary>
        /// Called to pack up Prepare data.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // CHeck if already prepared
            if (this.savedPrepareArgs == null)
            {
                // Call base class
                base.CollatePrepareData();
            }
            else
            {
                // Use saved
                this.PrepareData = savedPrepareArgs;
            }
        }

        #region Methods

        /// <summary>
        ///     Process the function input.
        /// </summary>
        /// <param name="e">
        ///     The event.
        /// </param>
        protected override
            void Input(ValueEventArgs e)
        {
            // Every input goes to the parent, which passes on only switch values.
            this.parent.CopyConnection(e);
        }

        #endregion
    }
}
