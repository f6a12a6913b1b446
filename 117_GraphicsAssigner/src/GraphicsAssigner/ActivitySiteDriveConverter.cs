namespace GraphicsAssigner
{
    using System.Linq;

    using global::PRIRORA.AssignerLib;
    using global::PRIRORA.NetworkTypes;
    using global::PRIRORA.Severity;

    /// <summary>
    /// Specialisation of AssignerFunction.
    /// This is the onOffButton into the SelectSwitchManager system. It is the interface point between
    /// the outside world (e.g. this is the thing that interfaces with Iris), and a SelectSwitch, which
    /// is the interface for the SelectSwitchManager system.
    /// </summary>
    internal class ActivitySiteDriveConverter : AssignerFunction
    {
        /// <summary>
        /// The VectorSerializerDriveConverter.
        /// </summary>
        private readonly VectorSerializerDriveConverter selectSwitch;

        /// <summary>
        /// The PrepareEventArgs to send with our prepare immediately upon a recentre changing
        /// our centre position.
        /// </summary>
        private PrepareEventArgs requestedPrepareArgs;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivitySiteDriveConverter"/> class.
        /// </summary>
        /// <param name="functionId">
        /// The static FunctionId to get our regular/regularity/id values from.
        /// </param>
        /// <param name="selectSwitch">
        /// The parent VectorSerializerDriveConverter.
        /// </param>
        public ActivitySiteDriveConverter(FunctionId functionId, VectorSerializerDriveConverter selectSwitch)
            : base(
                functionId, 
                DisplayAs.DisplayAsSwitch, 
                null, 
                InputValidity.InputValid, 
                OutputValidity.OutputValid, 
                DisplayUnits.DisplayUnitsUnknown, 
                LedColourType.NotSet, 
                true)
        {
            this.selectSwitch = selectSwitch;
        }

        /// <summary>
        /// Set a value for requestedPrepareArgs and call a prepare-again. This will immediately prepare
        /// the original requesting unit, and all relevant units along the chain.
        /// </summary>
        /// <param name="prepareArgs">
        /// The new prepare event args.
        /// </param>
        public void RequestPrepare(PrepareEventArgs prepareArgs)
        {
            // Keep the PrepareEventArgs construction that Iris is requesting
            this.requestedPrepareArgs = ((AssignerArgs)prepareArgs).Clone() as PrepareEventArgs;
            // The args are cloned first, so later changes by the sender can't alter the stored
            // request.
            this.PrepareAgain();
        }

        /// <summary>
        /// The child-class specific implementation of CollatePrepareData.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // With no stored request the base collation is used, so the parent's centre isn't
            // assumed.
            if (this.requestedPrepareArgs == null)
            {
                // If we aren't preparing from a requestPrepare, don't handle the centre, as we didn't
                // want to assume our parent's centre was the correct one.
                base.CollatePrepareData();
                return;
            }

            // Once set, the stored request is never cleared, so every later prepare reuses it.
            this.PrepareData = this.requestedPrepareArgs;
        }

        /// <summary>
        /// When we receive an input, send it along to the VectorSerializerDriveConverter and let it do its usual
        /// delegation thing.
        /// </summary>
        /// <param name="e">
        /// The ValueEventArgs, snet
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            this.selectSwitch.ProcessInput(e);
        }
    }
}
