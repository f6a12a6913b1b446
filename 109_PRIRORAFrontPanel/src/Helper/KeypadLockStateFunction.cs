/*
 * A boolean keypad-lock function that starts at false. It is driven by a switch assigner using the
 * given names, stored in the Misc show-file storage and not grouped.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Helper
{
    internal class KeypadLockStateFunction : BoolGenericFunction
    {
        private static readonly PRIRORA.NetworkTypes.BoolValueEventArgs s_offValue = NetworkTypes.BoolValueEventArgs.False;
        
        public KeypadLockStateFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(s_offValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, new []{"Lock", "Lkuser", "Lock User Keys"}, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Left empty, so changes to the lock state drive no hardware from this class.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
