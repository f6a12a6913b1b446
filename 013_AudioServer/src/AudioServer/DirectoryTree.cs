/*
 * Holds a saved additive-mode switch state and raises the timerLength event whenever
 * UpdateHardware finds it differs from the value it last saw. The event carries no value, so
 * subscribers must read CurrentBoolValue themselves.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Switch function for the additive group mode.
    /// </summary>
    internal class DirectoryTree : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;
        private static readonly string[] Labels = { "Add", "Additive Mode", "Additive Group Mode" };

        private bool lastValue;

        public DirectoryTree(string name, AssignerRegularity id, int min, int max)
            : base(InitialValue, false)
        {
            lastValue = CurrentBoolValue.BoolValue;
            SetFunctions(new SwitchGenericAssignerFunction(name, id, min, max, Labels, this),
                        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                        new NoGenericGrouping(this));
        }

        /// <summary>
        /// Raised when the additive mode has changed.
        /// </summary>
        public event EventHandler timerLength;

        private void OnAdditiveModeChanged()
        {
            // Copies the delegate to a local, so the null check and the call use the same
            // subscriber list even if a subscriber detaches in between.
            EventHandler handler = timerLength;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void UpdateHardware()
        {
            bool value = CurrentBoolValue.BoolValue;
            // Comparing with lastValue means repeated runs with an unchanged state raise no event.
            if (value != lastValue)
            {
                lastValue = value;
                OnAdditiveModeChanged();
            }
        }
    }
}
