/*
 * Wraps a text generic function and raises TextValueChanged with the new string whenever
 * UpdateHardware sees a value that differs from the last one it saw. The constructor seeds that
 * last value with the initial text, so the initial value itself is never reported.
 */
#region Using

using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace AudioServer
{
    /// <summary>Text function that reports changes of its text value.</summary>
    internal class NotifyingTextFunction : TextGenericFunction
    {
        private string lastTextValue;

        public NotifyingTextFunction(FunctionId functionId, string initialValue, string[] alternateFunctionIds)
            : base(new TextValueEventArgs(initialValue), false)
        {
            lastTextValue = initialValue;

            SetFunctions(new TextGenericAssignerFunction(functionId, alternateFunctionIds, this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        public event EventHandler<string> TextValueChanged;

        #region Overrides of GenericFunction

        protected override void UpdateHardware()
        {
            var newValue = CurrentTextValue.TxtValue;
            // String inequality here is ordinal, so setting the same text again raises nothing,
            // while a case-only change does raise.
            if (newValue != lastTextValue)
            {
                lastTextValue = newValue;
                TextValueChanged?.Invoke(this, newValue);
            }
        }

        #endregion
    }
}
