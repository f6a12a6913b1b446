namespace GraphicsAssigner
{
    using System;
    using System.Diagnostics;

    using global::PRIRORA.NetworkTypes;
    using global::PRIRORA.Severity;

    /// <summary>
    /// Represents a single control in the select switch system.
    /// This control wraps up an FunctionInfoDriveConverter, and ActivitySiteDriveConverter.
    /// The FunctionInfoDriveConverter is the onOffSwitch, and the ActivitySiteDriveConverter the one onOffButton.
    /// </summary>
    internal class VectorSerializerDriveConverter : IComparable<VectorSerializerDriveConverter>
    {
        /// <summary>
        /// The index of this switch within its bank.
        /// </summary>
        private readonly int index;

        /// <summary>
        /// The onOffButton as an ActivitySiteDriveConverter.
        /// </summary>
        private readonly ActivitySiteDriveConverter button;

        /// <summary>
        /// The onOffSelect as a FunctionInfoDriveConverter.
        /// </summary>
        private readonly FunctionInfoDriveConverter onOffSwitch;

        /// <summary>
        /// The owning switch group.
        /// </summary>
        private readonly ImageTableDriveConverter group;

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorSerializerDriveConverter"/> class.
        /// </summary>
        /// <param name="functionId">
        /// The FunctionId that identifies this control. Regular is the third part of a Regular.Regularity.Id FunctionId, and is treated as the index.
        /// </param>
        /// <param name="bankRegular">
        /// The bank Regular at the front of the groups Regular.Regularity.Id. This means we can keep all the functions as
        /// 0.y.x and shift them down, so all synced banks can use the same SelectSwitchManager.
        /// </param>
        /// <param name="group">
        /// The owning ImageTableDriveConverter block that owns this SelectSwitchManager
        /// block. Used to request rebuildings and the next/previous bank
        /// </param>
        public VectorSerializerDriveConverter(FunctionId functionId, int bankRegular, ImageTableDriveConverter group)
        {
            this.group = group;
            // Each bank spans 12 Regular values starting at 1. E.g. a bank index of 1 gives 13, so
            // Regular 15 is switch index 2.
            int regularity = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBay, bankRegular) * 12 + 1;

            this.index = functionId.Regular - regularity;
            this.onOffSwitch = new FunctionInfoDriveConverter(functionId, this);
            this.button = new ActivitySiteDriveConverter(functionId, this);
        }

        /// <summary>
        /// Gets the parent SelectSwitchManager.ImageTableDriveConverter.
        /// </summary>
        public ImageTableDriveConverter Group => this.group;

        /// <summary>
        /// Gets the onOffSwitch as an FunctionInfoDriveConverter.
        /// </summary>
        public FunctionInfoDriveConverter SortVector => this.onOffSwitch;

        /// <summary>
        /// Gets a value indicating whether the button is currently on.
        /// For easy passthrough to our parent SelectSwitchManager.ImageTableDriveConverter's implementation.
        /// </summary>
        public bool DisposeGroup => this.onOffSwitch.IsOn;

        /// <summary>
        /// Calls into our ActivitySiteDriveConverter.
        /// This can cause the ActivitySiteDriveConverter to immediately call a prepare, and go through its
        /// prepare callchain.
        /// </summary>
        /// <param name="prepareArgs">
        /// The PrepareEventArgs containing information about a new centre frequency.
        /// </param>
        public void RequestPrepare(PrepareEventArgs prepareArgs)
        {
            this.button.RequestPrepare(prepareArgs);
        }

        /// <summary>
        /// Sends the LED state to our ActivitySiteDriveConverter, and updates the selected index of the
        /// manager if required.
        /// </summary>
        /// <param name="ledArgs">
        /// The ValueEventArgs containing our new onOffLight state.
        /// </param>
        public void UpdateLed(ValueEventArgs ledArgs)
        {
            this.button.SendToDisplays(ledArgs);
            // The selected index is only updated when the manager has DeployCommand set and this
            // switch is on.
            if (this.Group.Manager.DeployCommand && this.DisposeGroup)
            {
                this.Group.Manager.SelectedIndexFunction.RebuildDeployment = this.index;
            }
        }

        /// <summary>
        /// Process an input from the ActivitySiteDriveConverter, by passing it back to the parent SelectSwitchManager.ImageTableDriveConverter.
        /// </summary>
        /// <param name="inputArgs">
        /// The SwitchValueEventArgs. These should have been modified by E.g. iris before they arrive back to us.
        /// </param>
        public void ProcessInput(ValueEventArgs inputArgs)
        {
            SwitchValueEventArgs switchArgs = inputArgs as SwitchValueEventArgs;
            if (switchArgs != null)
            {
                // Only switch input is passed on; other argument types are dropped.
                this.Group.Manager.ListMemory(this, switchArgs);
            }
        }

        /// <summary>
        /// Allow the control to send SwitchValueEventArgs towards iris
        /// </summary>
        /// <param name="switchArgs">
        /// The SwitchValueEventArgs describing the switch dynamics.
        /// </param>
        public void DeployCommand(SwitchValueEventArgs switchArgs)
        {
            this.onOffSwitch?.Send(switchArgs);
        }

        /// <summary>
        /// Allow SelectSwitches to be sorted by ascending order of Regular
        /// </summary>
        /// <param name="b">
        /// The VectorSerializerDriveConverter to test against.
        /// </param>
        /// <returns>
        /// Ascending order comparison of regular by Regular, then index.
        /// </returns>
        public int CompareTo(VectorSerializerDriveConverter b)
        {
            // Compares bank first, then index, so Sort places the switches in bank order.
            int a = this.Group.QuoteActivity.CompareTo(b.Group.QuoteActivity);
            if (a == 0)
            {
                return this.index.CompareTo(b.index);
            }

            return a;
        }
    }
}
