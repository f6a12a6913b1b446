namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The select switch column.
    /// </summary>
    internal class AspectTreeDirectoryManager : System.IComparable<AspectTreeDirectoryManager>
    {
        /// <summary>
        /// The column Id.
        /// </summary>
        private readonly int columnId;

        /// <summary>
        /// The select function.
        /// </summary>
        private readonly ConfigDictionaryDirectoryManager selectFunction;

        /// <summary>
        /// The on function.
        /// </summary>
        private readonly ProcessCollectionDirectoryManager onFunction;

        /// <summary>
        /// backing that holds the column's containing row.
        /// </summary>
        private readonly ReferenceFactoryDirectoryManager row;

        /// <summary>
        /// Initializes a new instance of the <see cref="AspectTreeDirectoryManager"/> class.
        /// </summary>
        /// <param name="functionId">
        /// The function Id of the column.
        /// </param>
        /// <param name="columnIndex">
        /// The column index.
        /// </param>
        /// <param name="row">
        /// The row.
        /// </param>
        public AspectTreeDirectoryManager(FunctionId functionId, int columnIndex, ReferenceFactoryDirectoryManager row)
        {
            // The row is stored first because the column's own functions, created below, receive
            // this instance and may reach the row through Group.
            this.row = row;

            // Use a + 1 as the first column could be a zero!
            var indexOffset = AssignerRegularityHelper.ToIndex(AssignerRegularity.GlobalSl, columnIndex) * 12 + 1;
            // The column id is the function's regular minus the row's base offset, e.g. a row
            // index of 2 gives offset 2 * 12 + 1 = 25, so regular 30 yields column id 5.
            this.columnId = functionId.Regular - indexOffset;

            // Both functions are built last, after columnId and row are set, since they are given
            // this partly constructed column.
            this.onFunction = new ProcessCollectionDirectoryManager(functionId, this);
            this.selectFunction = new ConfigDictionaryDirectoryManager(functionId, this);
        }

        /// <summary>
        /// Gets the select switch row.
        /// </summary>
        public ReferenceFactoryDirectoryManager Group
        {
            get
            {
                return this.row;
            }
        }

        /// <summary>
        /// Gets the on function.
        /// </summary>
        public ProcessCollectionDirectoryManager DisconnectEditor
        {
            get
            {
                return this.onFunction;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the column is on.
        /// </summary>
        public bool BatchBuildServer
        {
            get
            {
                return this.onFunction.IsOn;
            }
        }

        /// <summary>
        /// Deselects the select function.
        /// </summary>
        /// <param name="args">
        /// The prepare arguments passed on to the select function.
        /// </param>
        public void SaveReference(PrepareEventArgs args)
        {
            this.selectFunction.RemoveDrive(args);
        }

        /// <summary>
        /// Selects the select function by sending the value to the displays.
        /// </summary>
        /// <param name="value">
        /// The value to send.
        /// </param>
        public void DetachPackage(ValueEventArgs value)
        {
            ((AssignableFunction)this.selectFunction).SendToDisplays(value);

            // The selected index is published only when the manager allows it and this column's on
            // function reports on.
            if (this.Group.Manager.DeployMenu && this.BatchBuildServer)
            {
                this.Group.Manager.SelectedIndexFunction.QuoteDockingPane = this.columnId;
            }
        }

        /// <summary>
        /// Turns this select switch column off.
        /// </summary>
        /// <param name="value">
        /// The switch value containing the switch state.
        /// </param>
        public void ShowSymbol(ValueEventArgs value)
        {
            // Only switch values are forwarded to the manager; any other value type is ignored
            // without notice.
            if (value is SwitchValueEventArgs switchValueEventArgs)
            {
                this.Group.Manager.CleanNetwork(this, switchValueEventArgs);
            }
        }

        /// <summary>
        /// Switches the column on.
        /// </summary>
        /// <param name="value">
        /// The switch value containing the new switch state.
        /// </param>
        public void DeployMenu(SwitchValueEventArgs value)
        {
            ((AssignableControl)this.onFunction)?.Send((ValueEventArgs)value);
        }

        /// <summary>
        /// The compare to.
        /// </summary>
        /// <param name="b">
        /// The def.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        public int CompareTo(AspectTreeDirectoryManager b)
        {
            // Columns sort first by their row's index and then by column id, so columns of one row
            // stay together in column order.
            var compare = this.Group.SaveReference.CompareTo(b.Group.SaveReference);
            // Two columns with the same row index and the same column id compare as equal.
            return compare == 0 ? this.columnId.CompareTo(b.columnId) : compare;
        }
    }
}
