/*
 * Keeps a text value stored encrypted for the current user and raises an event carrying the new
 * text whenever a hardware update finds it changed. The constructor wires an assigner built from
 * the function id and options, user-storage persistence and no grouping.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Cryptography;
using System;

namespace PRIRORA.TempestDante
{
    internal class ActivatorTreeEditorSerializer : EncryptedTextGenericFunction
    {
        private string lastValue;

        public ActivatorTreeEditorSerializer(
            FunctionId functionId,
            string initialValue,
            string[] options
        )
            : base(new TextValueEventArgs(initialValue), functionId.Name, ProtectionScope.CurrentUser)
        {
            // Seeding with the initial value means an update raises nothing until the text
            // actually differs from it.
            lastValue = initialValue;
            SetFunctions(
                new EncryptedTextGenericAssignerFunction(
                    functionId,
                    options,
                    this
                ),
                new UserStorageGenericStorage(this),
                new NoGenericGrouping(this)
            );
        }
        public event EventHandler<string> outputCountAndcancelAvailable;

        /// <summary>
        /// Does nothing when the storage isn't a FileStorageGenericStorage, because the as-cast
        /// then yields null.
        /// </summary>
        public void CheckAssembly() => (GenericStorage as FileStorageGenericStorage)?.ForceLoad();
        protected override void UpdateHardware()
        {
            var TxtValue = CurrentTextValue.TxtValue;
            // Repeated updates with unchanged text fire no event, so subscribers only see
            // transitions.
            if (TxtValue != lastValue)
            {
                lastValue = TxtValue;
                outputCountAndcancelAvailable?.Invoke(this, TxtValue);
            }
        }
    }
}
