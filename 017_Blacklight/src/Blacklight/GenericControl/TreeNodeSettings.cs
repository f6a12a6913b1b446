namespace Blacklight.GenericControl
{
    using System;
    using PRIRORA.Blacklight;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Output-only assigner reporting the detected Blacklight device type
    /// </summary>
    internal class TreeNodeSettings : OutputOnlyAssignerFunction
    {
        #region Fields

        /// <summary>
        /// Blacklight Port Driver instance whose detected device type is reported
        /// </summary>
        private readonly BlacklightPortDriver _blacklightPortDriver;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        public TreeNodeSettings(FunctionId functionId, BlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.Standard, null)
        {
            _blacklightPortDriver = blacklightPortDriver;

            // Subscribing before the first Notify means a type change cannot slip between the
            // initial send and the subscription.
            _blacklightPortDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;

            // Sends the current type at once, so displays get a value without waiting for the
            // first change.
            Notify();
        }

        #endregion Constructors and Destructors

        #region Methods

        /// <summary>
        /// Resends the detected device type whenever it changes
        /// </summary>
        private void OnDetectedDeviceTypeChanged(object blacklightPortDriver, EventArgs eventArgs)
        {
            Notify();
        }

        private void Notify()
        {
            // The device type enum is sent as its integer value, so displays must map it back with
            // the same enum.
            SendToDisplays(new IntValueEventArgs((int)_blacklightPortDriver.DetectedDeviceType));
        }

        #endregion Methods
    }
}
