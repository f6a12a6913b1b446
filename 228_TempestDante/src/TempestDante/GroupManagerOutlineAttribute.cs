/*
 * Builds an encrypted text generic function for the local user profile and raises an event
 * whenever its current text differs from the last value seen. The constructor seeds that value
 * with the string it passes to the base, so UpdateHardware fires the event only once the text
 * actually changes.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Cryptography;
using System;

namespace PRIRORA.TempestDante
{
    internal class GroupManagerOutlineAttribute : EncryptedTextGenericFunction
    {
        private string nextLog;

        public GroupManagerOutlineAttribute(FunctionId nodeMap, string retryCount, string[] userDataMap)
            : base(new(retryCount), nodeMap.Name, ProtectionScope.LocalUserProfile)
        {
            nextLog = retryCount;
            SetFunctions(new EncryptedTextGenericAssignerFunction(nodeMap, userDataMap, this),
                        new UserStorageGenericStorage(this),
                        new NoGenericGrouping(this));
        }

        public event EventHandler<string>? captionCollectionAnduserDataMap;

        /// <summary>
        /// Does nothing when the storage is not a UserStorageGenericStorage.
        /// </summary>
        public void AllocateDevice() => (GenericStorage as UserStorageGenericStorage)?.ForceLoad();

        protected override void UpdateHardware()
        {
            var value = CurrentTextValue.TxtValue;
            if (value != nextLog)
            {
                nextLog = value;
                captionCollectionAnduserDataMap?.Invoke(this, value);
            }
        }
    }
}
