/*
 * Wraps a text value in a generic function whose assigner, user storage and no-grouping parts all
 * refer back to this instance. It raises childPathAndfirstAddress with the new text whenever a
 * hardware update finds the text differs from the last value seen.
 */
namespace PRIRORA.TempestDante
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using System;

    internal class FormOptionsDirectoryManager : TextGenericFunction
    {
        /// <summary>
        /// Starts as the constructor's initial text, so the event fires only when the text later
        /// changes away from it.
        /// </summary>
        private string lastValue;

        public FormOptionsDirectoryManager(FunctionId captionID, string firstAddress, string[] rootLog)


            : base(new TextValueEventArgs(firstAddress), false)
        {
            lastValue = firstAddress;
            SetFunctions(new TextGenericAssignerFunction(captionID, rootLog, this), new UserStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        public event EventHandler<string> childPathAndfirstAddress;

        public void ExtractReference()
        {
            (GenericStorage as UserStorageGenericStorage)?.ForceLoad();
        }

        protected override void UpdateHardware()
        {
            var newValue = CurrentTextValue.TxtValue;
            if (newValue != lastValue)
            {
                lastValue = newValue;
                childPathAndfirstAddress?.Invoke(this, newValue);
            }
        }
    }
}
