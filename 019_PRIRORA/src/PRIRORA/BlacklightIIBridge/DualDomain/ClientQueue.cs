/*
 * Holds one text value, starting empty, for one TDM bulk receive slot, and binds it to an assigner
 * function named as the device name, with no storage and no grouping. When a hardware update is
 * requested, nothing is written here. Instead, filterInitializedAndfirstLog is raised with the
 * slot number so a subscriber can act on it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using System;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /// <summary>
    ///     Represents the name of a Blacklight II Bridge device.
    /// </summary>
    internal sealed class ClientQueue : TextGenericFunction
    {
        private readonly int slotIndex;

        public ClientQueue(int slot)
            : base(new TextValueEventArgs(string.Empty), false)
        {
            slotIndex = slot;

            // Passing the slot into the identity keeps each receive slot's function apart, for
            // example slot 0 and slot 3.
            var functionId = new FunctionId(
                "BlacklightIIBridgeDeviceName",
                AssignerRegularity.ForEachTdmBulkReceiveSlot,
                slot,
                0);

            SetFunctions(
                new TextGenericAssignerFunction(functionId, keywordsEnabled, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            // Under the Talberen environment the name is shown but storage is marked read-only.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                // Only the input validity changes, so the value is still shown but cannot be
                // stored.
                GenericAssignerFunction.SetInputValidity(InputValidity.FunctionStorageIsReadOnly, true);
            }
        }

        /// <summary>
        /// Keyword aliases given to the assigner function. Because the array is static, every slot
        /// shares it.
        /// </summary>
        private static readonly string[] keywordsEnabled = { "BBDN", "BLB Name", "Blacklight II Bridge device name" };

        protected override void UpdateHardware()
        {
            CheckConfig();
        }

        #region Event generation methods

        private void CheckConfig()
        {
            if (filterInitializedAndfirstLog != null)
            {
                // A handler receives slotIndex, for example 5 for the instance built with slot 5,
                // so one handler can serve several slots.
                filterInitializedAndfirstLog(this, new IntValueEventArgs(slotIndex));
            }
        }

        #endregion
        public event EventHandler<IntValueEventArgs> filterInitializedAndfirstLog;
    }
}
