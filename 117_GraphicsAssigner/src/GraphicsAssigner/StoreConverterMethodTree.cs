namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Provides an interface class for creating controls used by button switch manager.
    /// </summary>
    internal class StoreConverterMethodTree
        : AssignerControl
    {
        #region Fields

        /// <summary>
        /// The parent button switch manager group.
        /// </summary>
        private readonly ProjectOptionsMethodTree parent;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the SwitchManagerControl class with the specified control name string, regular
        ///     value and index.
        /// </summary>
        /// <param name="functionId">
        /// The function id.
        /// </param>
        /// <param name="parent">
        /// The function group.
        /// </param>
        public StoreConverterMethodTree(FunctionId functionId, ProjectOptionsMethodTree parent)
            : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular, functionId.Index)
        {
            // The parent may be null, and every use below is guarded with ?.
            this.parent = parent;
        }

        /// <summary>
        ///     Gets a value indicating whether the select function light is on.
        /// </summary>
        public bool IsOn { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Called when preparing control.
        /// </summary>
        /// <param name="e">
        /// The preparation object.
        /// </param>
        public override void Prepare(PrepareEventArgs e)
        {
            // Each prepare is passed on so the parent's display function can save it and prepare
            // itself again with the new assignment.
            this.parent?.DisconnectBitmap(e);
        }


        /// <summary>
        /// Called when the control received a display command.
        /// </summary>
        /// <param name="e">The value to display.</param>
        public override void Display(ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs != null)
            {
                var ledStatus = ledValueEventArgs.LedStatus;

                // Any status other than Off or Invalid counts as on, including flashing.
                IsOn = ledStatus != LedStatus.Off
                               && ledStatus != LedStatus.Invalid;

                // Set LED underlying group display
                parent?.OrderToolbar(IsOn
                    && this.parent.Group.Manager.OnArgs != null
                        ? this.parent.Group.Manager.OnArgs
                        : e);
            }
        }

        #endregion
    }
}
