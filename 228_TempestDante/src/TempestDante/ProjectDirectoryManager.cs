/*
 * Text value protected at LocalMachine scope whose constructor wires its assigner, storage and
 * grouping parts. UpdateHardware raises childPathAndfirstAddress with the new text when it differs
 * from the last text reported.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Cryptography;

namespace PRIRORA.TempestDante
{
    internal class ProjectDirectoryManager : EncryptedTextGenericFunction
    {
        public ProjectDirectoryManager(FunctionId functionId, string initialValue, string[] assignerValues)
            : base(new TextValueEventArgs(initialValue), functionId.Name, ProtectionScope.LocalMachine)
        {
            // Seeding with the initial value means no event fires for the value the object starts
            // with.
            lastTextValue = initialValue;
            SetFunctions(new EncryptedTextGenericAssignerFunction(functionId, assignerValues, this), new UserStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        private string lastTextValue;

        public event EventHandler<string> childPathAndfirstAddress;

        /// <summary>
        /// Has an effect only when the storage is a UserStorageGenericStorage.
        /// </summary>
        public void ExtractReference()
        {
            (GenericStorage as UserStorageGenericStorage)?.ForceLoad();
        }

        protected override void UpdateHardware()
        {
            var text = CurrentTextValue.TxtValue;
            // Unchanged text raises nothing, so repeated updates with the same value fire the
            // event once.
            if (text != lastTextValue)
            {
                lastTextValue = text;
                childPathAndfirstAddress?.Invoke(this, text);
            }
        }
    }
}
