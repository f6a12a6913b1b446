/*
 * Holds an on/off setting with switch legends of increasing length, stored through a
 * ShowfileStorageGenericStorage, and raises ModeChanged only when the value actually changes.
 * UpdateHardware compares the current value with the last one it applied, so repeated updates with
 * an unchanged value raise no event.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace PRIRORA.AudioServer.Common.CentreSectionLib
{
    public class AdditiveGroupModeFunction : BoolGenericFunction
    {
        /// <summary>
        /// Seeded in the constructor from the value current then, so a first update carrying that
        /// same value raises no event.
        /// </summary>
        private bool m_lastStateApplied;

        public event EventHandler ModeChanged;

        private void OnModeChanged()
        {
            ModeChanged?.Invoke(this, EventArgs.Empty);
        }

        private static readonly BoolValueEventArgs s_initVal = BoolValueEventArgs.False;
        private static readonly string[] s_legends = { "Add", "Additive Mode", "Additive Group Mode" };


        public AdditiveGroupModeFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(s_initVal, false)
        {
            // Start with stored value unchanged
            m_lastStateApplied = CurrentBoolValue.BoolValue;

            // Combo control/storage
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, s_legends, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                         new NoGenericGrouping(this));
        }


        protected override void UpdateHardware()
        {
            var newValue = CurrentBoolValue.BoolValue;
            if (newValue != m_lastStateApplied)
            {
                m_lastStateApplied = newValue;
                OnModeChanged();
            }
        }
    }
}
