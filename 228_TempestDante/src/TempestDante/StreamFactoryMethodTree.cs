/*
 * Wraps a text value so that listeners hear about it only when it actually changes. The
 * constructor records the initial text and wires up an assigner built from the function id and
 * values, user storage and no grouping. Each hardware update compares the current text with the
 * last reported one before raising the event.
 */
namespace PRIRORA.TempestDante
{
    using System;

    class StreamFactoryMethodTree : PRIRORA.GenericFunctionLib.TextGenericFunction
    {
        private string lastTextValue;

        public StreamFactoryMethodTree(PRIRORA.NetworkTypes.FunctionId functionId, string initialText, string[] values)
            : base(new PRIRORA.NetworkTypes.TextValueEventArgs(initialText), false)
        {
            lastTextValue = initialText;

            this.SetFunctions(new PRIRORA.GenericFunctionLib.TextGenericAssignerFunction(functionId, values, this),
                new PRIRORA.GenericFunctionLib.UserStorageGenericStorage(this),
                new PRIRORA.GenericFunctionLib.NoGenericGrouping(this));
        }

        public event EventHandler<string> propStoreHandleAndchildWrapper;

        public void RemoveDisk()
        {
            ((this.GenericStorage as PRIRORA.GenericFunctionLib.UserStorageGenericStorage) as PRIRORA.GenericFunctionLib.FileStorageGenericStorage)?.ForceLoad();
        }

        protected override void UpdateHardware()
        {
            string currentText = this.CurrentTextValue.TxtValue;
            // Equal text is ignored, so repeated updates with the same value raise nothing, and
            // the initial text counts as already reported.
            if (currentText != lastTextValue)
            {
                lastTextValue = currentText;
                propStoreHandleAndchildWrapper?.Invoke(this, currentText);
            }
        }
    }
}
