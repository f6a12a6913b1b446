/*
 * Holds an encrypted text value in its base class, wired to an assigner function, user storage and
 * no grouping. Whenever UpdateHardware finds text that differs from the last value it reported, it
 * raises ValueChanged with that text.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Cryptography;
using System;

namespace PRIRORA.TempestDante
{
    internal class NotifyingEncryptedTextFunction : EncryptedTextGenericFunction
    {
        public NotifyingEncryptedTextFunction(FunctionId functionId, string initialValue, string[] aliases) : base(new TextValueEventArgs(initialValue), functionId.Name, ProtectionScope.PerProductPerUserPerMachine)
        {
            // Seeding lastValue with the initial text means an update that still carries that text
            // raises no event.
            lastValue = initialValue;
            SetFunctions(
                new EncryptedTextGenericAssignerFunction(functionId, aliases, this),
                new UserStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        private string lastValue;

        /// <summary>
        /// This event is raised after the value of this Object has been changed.
        /// </summary>
        public event EventHandler<string> ValueChanged;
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

            // Plain string equality, so setting "abc" again after "abc" raises nothing; lastValue
            // is stored before the event fires.
            if (currentValue != lastValue)
            {
                lastValue = currentValue;
                this.ValueChanged?.Invoke(this, currentValue);
            }
        }
    }
}
