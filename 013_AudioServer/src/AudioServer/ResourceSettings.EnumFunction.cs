using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Enum function held by a settings block that signals changes of its value.
    /// </summary>
    /// <typeparam name="TEnum">The enum type being used.</typeparam>
    /// <seealso cref="EnumGenericFunction{TEnum}" />
    internal class ResourceSettings<TEnum> : EnumGenericFunction<TEnum>, TeltanexContext where TEnum : struct, Enum
    {
        protected readonly ComponentDesigner nextLine;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceSettings{TEnum}" /> class.
        /// </summary>
        /// <param name="functionId">The block ID for this function.</param>
        /// <param name="assignerGroup">The assigner group to add this function to.</param>
        /// <param name="xPosition">The x position for the assigner for this function.</param>
        /// <param name="yPosition">The y position for the assigner for this function.</param>
        /// <param name="assignerNames">The strings to use as the assigner data.</param>
        /// <param name="settings">The settings block that owns this function.</param>
        /// <param name="defaultValue">The default value to use for this function.</param>
        /// <param name="allowedValues">The enum value selector.</param>
        public ResourceSettings(string functionId, AssignerRegularity assignerGroup, int xPosition, int yPosition, string[] assignerNames, ComponentDesigner settings, EnumValueEventArgs<TEnum> defaultValue, IEnumerable<TEnum> allowedValues = null) : base(defaultValue, allowedValues, false)
        {
            nextLine = settings;
            // The settings block must be stored first; its AutoSection picks the snapshot storage.
            SetFunctions(new EnumGenericAssignerFunction<TEnum>(functionId, assignerGroup, xPosition, yPosition, assignerNames, this), new SnapshotStorageGenericStorage(this, settings.AutoSection), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Raised when the value has changed.
        /// </summary>
        public event EventHandler previousId;

        /// <summary>
        /// Raises the <see cref="previousId"/> event.
        /// </summary>
        private void RaiseValueChanged()
        {
            previousId?.Invoke(this, EventArgs.Empty);
        }

        #region Public Properties

        /// <summary>
        /// Gets the current enum value.
        /// </summary>
        public TEnum CleanSolution
        {
            get
            {
                return CurrentEnumValue.EnumValue;
            }
        }

        #endregion

        #region Public Functions

        void TeltanexContext.FindDevice()
        {
            // Raises the change even when the settings block is not active, so a mode switch can
            // push its value out.
            RaiseValueChanged();
        }

        #endregion

        #region Protected Functions

        protected override void UpdateHardware()
        {
            // Hardware changes are reported only while the owning settings block is active, so
            // inactive modes stay silent.
            if (nextLine.ReduceClient)
            {
                RaiseValueChanged();
            }
        }

        #endregion
    }
}
