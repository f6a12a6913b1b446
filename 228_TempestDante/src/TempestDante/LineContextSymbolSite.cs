/*
 * Holds a text value through the encrypted generic-function base class, wiring in an assigner,
 * user storage and no grouping. It remembers the last text it saw and raises an event with the new
 * text only when UpdateHardware finds that the current value differs from it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Cryptography;
using System;

namespace PRIRORA.TempestDante
{
    internal class LineContextSymbolSite : EncryptedTextGenericFunction
    {
        /// <summary>
        /// Starts as the initial text, so no event fires until the value actually changes.
        /// </summary>
        private string currentText;

        public LineContextSymbolSite(FunctionId functionId, string initialText, string[] options) :
            base(new TextValueEventArgs(initialText), functionId.Name, ProtectionScope.LocalMachine)
        {
            currentText = initialText;
            SetFunctions(new EncryptedTextGenericAssignerFunction(functionId, options, this),
                new UserStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        public event EventHandler<string> optionsLengthAndoptionsCache;

        public void CloneTemplate()
        {
            (GenericStorage as UserStorageGenericStorage)?.ForceLoad();
        }

        protected override void UpdateHardware()
        {
            var txtValue = CurrentTextValue.TxtValue;
            if (txtValue != currentText)
            {
                // The stored text is updated before the event is raised, so handlers that trigger
                // another update don't report the same change twice.
                currentText = txtValue;
                optionsLengthAndoptionsCache?.Invoke(this, txtValue);
            }
        }
    }
}
