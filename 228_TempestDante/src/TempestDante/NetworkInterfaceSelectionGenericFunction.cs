/*
 * Holds a per-user encrypted text setting of preferred network interface names and raises
 * ValueChanged when an applied value differs from the last one seen.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.TalbeVik.Cryptography;
using System;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Generic function used to configure preferred
    /// network audio interface NIC device names.
    /// </summary>
    internal class NetworkInterfaceSelectionGenericFunction : EncryptedTextGenericFunction
    {
        /// <summary>
        /// This starts as the initial value, so applying that same value raises no event.
        /// </summary>
        private string m_currentValue;

        public NetworkInterfaceSelectionGenericFunction(FunctionId p_FunctionId, string p_initialValue, string[] pref_types) : base(new TextValueEventArgs(p_initialValue), p_FunctionId.Name, ProtectionScope.CurrentUser)
        {
            m_currentValue = p_initialValue;

            SetFunctions(new EncryptedTextGenericAssignerFunction(p_FunctionId, pref_types, this),

                         new UserStorageGenericStorage     (this),

                         new NoGenericGrouping(this));
        } // ctor()

        public event EventHandler<String> ValueChanged;

        /// <summary>
        /// This does nothing when the storage is not a UserStorageGenericStorage.
        /// </summary>
        public void ReloadFromStorage()
        {
            (this.GenericStorage as PRIRORA.GenericFunctionLib.UserStorageGenericStorage)?.ForceLoad();
        }

        protected override void UpdateHardware()
        {
            var x = CurrentTextValue.TxtValue;
          
            // This uses string equality, so reapplying identical text is silent, while a change
            // between null and text counts as a change.
            if (x != m_currentValue)
            {
                m_currentValue = x;
                ValueChanged?.Invoke(this, x);

            } // if
        } // UpdateHardware()

    } // class NetworkInterfaceSelectionGenericFunction

} // namespace TempestDante
