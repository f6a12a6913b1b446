using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// An function to enable the sharing of a text value state.
    /// </summary>
    internal class NotifyingTextFunction : TextGenericFunction
    {
        /// <summary>
        /// Shares a plain text value and raises an event when it changes.
        /// </summary>
        public NotifyingTextFunction(FunctionId functionId, string initialValue, string[] aliases) : base(new TextValueEventArgs(initialValue), false)
        {
            // Seeding lastValue with the initial value keeps the first update with that same value
            // from raising the event.
            lastValue = initialValue;
            SetFunctions(
                new TextGenericAssignerFunction(functionId, aliases, this),
                new UserStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        #region Variables

        private string lastValue;

        #endregion

        #region Events

        /// <summary>
        /// This event is raised after the value of this Object has been changed.
        /// </summary>
        public event EventHandler<string> ValueChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Forces the storage to load the function value immediately.
        /// </summary>
        public void ForceLoad()
        {
            (GenericStorage as UserStorageGenericStorage)?.ForceLoad();
        }

        /// <inheritdoc />
        protected override void UpdateHardware()
        {
            string currentValue = CurrentTextValue.TxtValue;

            // The string comparison is by value, so an update with equal text raises no event. A
            // change to or from null does raise it.
            if (currentValue != lastValue)
            {
                // lastValue is updated before the event is raised, so a handler that triggers
                // another update with the same value raises nothing further.
                lastValue = currentValue;
                this.ValueChanged?.Invoke(this, currentValue);
            }
        }

        #endregion
    }
}
