namespace GraphicsAssigner
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Provides an interface class for creating a button selection manager control.
    /// </summary>
    internal class ProjectOptionsMethodTree
        : IComparable<ProjectOptionsMethodTree>
    {
        #region Fields

        /// <summary>
        /// The function index
        /// </summary>
        private readonly int index;

        /// <summary>
        /// The
        ///     <see cref="ConfigCollectionMethodTree"/> .
        /// </summary>
        private readonly ConfigCollectionMethodTree displayFunction;

        /// <summary>
        /// The select function.
        /// </summary>
        private readonly StoreConverterMethodTree selectControl;

        /// <summary>
        /// The owning
        ///     <see cref="PackageLoaderMethodTree"/> .
        /// </summary>
        private readonly PackageLoaderMethodTree group;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonFunctionGroup"/> class.
        /// </summary>
        /// <param name="functionId">The function id.</param>
        /// <param name="bank">The bank index.</param>
        /// <param name="group">The
        ///     <see cref="PackageLoaderMethodTree"/> .</param>
        public ProjectOptionsMethodTree(FunctionId functionId, int bank, PackageLoaderMethodTree group)
        {
            this.group = group;
            // Each bank covers 12 regulars starting at 1. For example, bank index 2 begins at
            // regular 25, so regular 27 gets an index of 2.
            var firstRegularInBank = AssignerRegularityHelper.ToIndex(AssignerRegularity.Bank, bank) * 12 + 1;
            this.index = functionId.Regular - firstRegularInBank;

            this.selectControl = new StoreConverterMethodTree(functionId, this);
            this.displayFunction = new ConfigCollectionMethodTree(functionId, this);
        }

        #region Public Properties

        /// <summary>
        /// Gets the
        ///     <see cref="PackageLoaderMethodTree"/> .
        /// </summary>
        public PackageLoaderMethodTree Group
        {
            get
            {
                return this.group;
            }
        }

        /// <summary>
        /// Gets the
        ///     <see cref="StoreConverterMethodTree"/> .
        /// </summary>
        public StoreConverterMethodTree SelectDockingPane
        {
            get
            {
                return this.selectControl;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the select function is on.
        /// </summary>
        public bool AllocateBookmark
        {
            get
            {
                return this.selectControl.IsOn;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Forwarded prepare event for re-assigning.
        /// </summary>
        /// <param name="prepareArgs">The prepare event args.</param>
        public void DisconnectBitmap(PrepareEventArgs prepareArgs)
        {
            // The parent function group shares the reassignment prepare through its display
            // function.
            this.displayFunction.UnregisterDisk(prepareArgs);
        }

        /// <summary>
        /// The display change.
        /// </summary>
        /// <param name="value">The event.</param>
        public void OrderToolbar(ValueEventArgs value)
        {
            // This function's display value has changed - forward to child's display function
            this.displayFunction.SendToDisplays(value);
            // The list index is moved only when the manager joins the view and this switch is
            // currently lit.
            if (this.Group.Manager.JoinView && this.AllocateBookmark)
            {
                // If this is the display function (child controls on select function)
                // set the associated list's to the index of this
                // function
                this.Group.Manager.SelectedIndexFunction.EnableEditor = this.index;
            }
        }

        /// <summary>
        /// Copy the value across to the manager's display function.
        /// </summary>
        /// <param name="value">The
        ///     <see cref="ValueEventArgs"/> .</param>
        public void CopyConnection(ValueEventArgs value)
        {
            var switchValueEventArgs = value as SwitchValueEventArgs;
            if (switchValueEventArgs != null)
            {
                // The manager decides what a switch press means for the group.
                this.Group.Manager.OrderMenu(this, switchValueEventArgs);
            }
        }

        /// <summary>
        /// Forward on the secondary value as a primary (for leds usually)
        /// </summary>
        /// <param name="value">The
        ///     <see cref="ValueEventArgs"/> .</param>
        public void JoinView(SwitchValueEventArgs value)
        {
            // The switch value is sent out again as a primary value on the select control.
            this.selectControl?.Send(value);
        }

        /// <summary>
        /// Allow sorting of the function
        /// </summary>
        /// <param name="b">The secondary operand.</param>
        /// <returns>For greater than 1, For equal 0, For lesser than -1</returns>
        public int CompareTo(ProjectOptionsMethodTree b)
        {
            // Ordering is by the groups' DisconnectBitmap value first, then by position within the
            // bank; a null operand throws.
            var result = this.Group.DisconnectBitmap.CompareTo(b.Group.DisconnectBitmap);
            if (result == 0)
            {
                return this.index.CompareTo(b.index);
            }

            return result;
        }

        #endregion
    }
}
