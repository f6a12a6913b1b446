using System;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Boolean function to switch signal input from the source to the loopback source and vice versa.
    /// </summary>
    internal class PackageSet : BoolGenericFunction, StreamStack
    {
        protected readonly DockingPaneOptions firstLine;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSet" /> class.
        /// </summary>
        /// <param name="functionId">The block ID for this function.</param>
        /// <param name="assignerGroup">The assigner group to add this function to.</param>
        /// <param name="xPosition">The x position for the assigner for this function.</param>
        /// <param name="yPosition">The y position for the assigner for this function.</param>
        /// <param name="assignerNames">The strings to use as the assigner data.</param>
        /// <param name="defaultValue">The default value to use for this function.</param>
        /// <param name="settings">The PathLive settings that own this function.</param>
        public PackageSet(string functionId, AssignerRegularity assignerGroup, int xPosition, int yPosition, string[] assignerNames, BoolValueEventArgs defaultValue, DockingPaneOptions settings) : base(defaultValue, false)
        {
            // Stored before SetFunctions, since settings.AutoSection selects the snapshot storage
            // used there.
            firstLine = settings;

            SetFunctions(new SwitchGenericAssignerFunction(functionId, assignerGroup, xPosition, yPosition, assignerNames, this), new SnapshotStorageGenericStorage(this, settings.AutoSection), new NoGenericGrouping(this));
        }

        #region Events

        /// <summary>
        /// Raised when the value of this function has changed.
        /// </summary>
        public event EventHandler nextGenerator;

        /// <summary>
        /// Raises the <see cref="nextGenerator" /> event.
        /// </summary>
        private void RaiseValueChanged()
        {
            nextGenerator?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Gets a value indicating whether this function is on and the PathLive block is live.
        /// </summary>
        public virtual bool ClearControl
        {
            get
            {
                // The switch alone does nothing; it only takes effect while the owning block is
                // live, and never before a PathLive block is registered.
                return CurrentBoolValue.BoolValue && firstLine.ChangeVector;
            }
        }

        /// <summary>
        /// Refreshes the hardware.
        /// </summary>
        void StreamStack.PublishGroup()
        {
            // Called when live state changes so the effective value is re-sent even though the
            // stored value did not change.
            base.RefreshHardware();
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Resends Value to hardware, doesn't signal value change
        /// </summary>
        protected override void UpdateHardware()
        {
            // Hardware output for this function is only the change event; listeners read
            // ClearControl to decide the effect.
            RaiseValueChanged();
        }

        #endregion
    }
}
