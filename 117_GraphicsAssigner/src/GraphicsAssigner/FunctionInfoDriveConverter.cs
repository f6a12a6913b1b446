namespace GraphicsAssigner
{
    using System;

    using global::PRIRORA.AssignerLib;
    using global::PRIRORA.NetworkTypes;
    using global::PRIRORA.Severity;

    /// <summary>
    /// Specialisation of AssignerControl.
    /// This is the onOffSwitch into the SelectSwitchManager system, and is in charge of knowing if its
    /// SelectSwitch is on, and relaying that information back to its parent VectorSerializerDriveConverter.
    /// </summary>
    internal class FunctionInfoDriveConverter : AssignerControl
    {
        /// <summary>
        /// The VectorSerializerDriveConverter.
        /// </summary>
        private readonly VectorSerializerDriveConverter selectSwitch;

        /// <summary>
        /// Whether the selectSwitch is on currently. Sent through to our VectorSerializerDriveConverter.
        /// </summary>
        private bool isOn;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionInfoDriveConverter"/> class.
        /// </summary>
        /// <param name="functionId">
        /// The FunctionId identifying this select.
        /// </param>
        /// <param name="selectSwitch">
        /// A reference back to the parent VectorSerializerDriveConverter, for reporting back of onEvents.
        /// </param>
        public FunctionInfoDriveConverter(FunctionId functionId, VectorSerializerDriveConverter selectSwitch)
            : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular, functionId.Index)
        {
            this.selectSwitch = selectSwitch;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this onOffSwitch is on.
        /// Used to indicate if the top-level onOff switch should be sent when committing/loading a deploy
        /// config.
        /// </summary>
        public bool IsOn { get => this.isOn; private set => this.isOn = value; }

        /// <summary>
        /// Passes a prepare request on to the parent VectorSerializerDriveConverter.
        /// </summary>
        /// <param name="e">the prepare event args</param>
        public override void Prepare(PrepareEventArgs e)
        {
            if (this.selectSwitch != null)
            {
                // The request is handed to the button side, which keeps a clone and prepares
                // again.
                this.selectSwitch.RequestPrepare(e);
            }
        }

        /// <summary>
        /// Processes a Display call from the user, updates the on state, and relays this information back
        /// to the parent VectorSerializerDriveConverter for its own LED update.
        /// </summary>
        /// <param name="e">
        /// The LedValueEventArgs sent with the onEvent.
        /// </param>
        public override void Display(ValueEventArgs e)
        {
            LedValueEventArgs ledArgs = e as LedValueEventArgs;
            if (ledArgs != null)
            {
                LedStatus ledStatus = ledArgs.LedStatus;
                // Every status other than Off and LowOff counts as on.
                this.IsOn = (ledStatus != LedStatus.Off && ledStatus != LedStatus.Dim);
                if (this.selectSwitch != null)
                {
                    // While on, the manager's OnArgs are shown instead of the incoming LED args,
                    // if the manager has any.
                    this.selectSwitch.UpdateLed(
                        this.IsOn && this.selectSwitch.Group.Manager.OnArgs != null
                            ? this.selectSwitch.Group.Manager.OnArgs
                            : ledArgs);
                }
            }
        }
    }
}
