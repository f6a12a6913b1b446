/*
 * Holds a text value that raises an event each time that value changes. The constructor wires an
 * option assigner, user-storage persistence and no grouping around this instance. CloneTemplate
 * forces that storage to load, and UpdateHardware compares the current text with the last value
 * seen before raising the event.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.TempestDante
{
    internal class BitmapTableSymbolSite : TextGenericFunction
    {
        private string lastValue;

        public BitmapTableSymbolSite(FunctionId functionId, string initialValue, string[] options) : base(new TextValueEventArgs(initialValue),false)
        {
            // Seeding with the initial value means an unchanged first update raises no event.
            lastValue = initialValue;
            SetFunctions(
                new TextGenericAssignerFunction(functionId, options, this),
                new UserStorageGenericStorage(this),
                new NoGenericGrouping(this)
                );
        }

        public event EventHandler<string> optionsLengthAndoptionsCache;

        public void CloneTemplate()
        {
            (GenericStorage as UserStorageGenericStorage)?.ForceLoad();
        }

        protected override void UpdateHardware()
        {
            string currentValue = CurrentTextValue.TxtValue;
            // The ordinal comparison is case-sensitive, so "A" followed by "a" counts as a change
            // and raises the event.
            if (string.Equals(currentValue, lastValue, StringComparison.Ordinal))
            {
                return;
            }
            lastValue = currentValue;
            optionsLengthAndoptionsCache?.Invoke(this, currentValue);
        }
    }
}
