using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.GenericFunctionLib.RealVcaMasterSlaveGenericGrouping;


namespace PRIRORA.AudioServer.Common.CentreSectionLib
{
    /// <summary>
    /// Console-wide servo mode switch. Pushes the current mode to every registered VCA slave
    /// grouping.
    /// </summary>
    public class FaderGroupServoModeFunction : BoolGenericFunction
    {
        private bool m_lastStateApplied;

        /// <summary>
        /// A HashSet, so registering the same grouping twice keeps one entry. Guarded by its own
        /// lock.
        /// </summary>
        private readonly HashSet<RealVcaMasterSlaveGenericGrouping> m_controlledSlaveGroupings = new HashSet<RealVcaMasterSlaveGenericGrouping>();


        private static readonly BoolValueEventArgs s_initVal = BoolValueEventArgs.False;


        public FaderGroupServoModeFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(s_initVal, false)
        {
            // Start with stored value unchanged
            m_lastStateApplied = CurrentBoolValue.BoolValue;

            // Combo control/storage
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, new [] {"Srvo", "Servo", "Servo Mode"}, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                         new NoGenericGrouping(this));
        }


        protected override void UpdateHardware()
        {
            var newValue = CurrentBoolValue.BoolValue;
            // Only a real change is pushed to slaves. Matching values do nothing.
            if (newValue != m_lastStateApplied)
            {
                m_lastStateApplied = newValue;

                RealVcaMasterSlaveGenericGrouping[] slaveGroupingsCopy;
                lock (m_controlledSlaveGroupings)
                {
                    // Copy under the lock, then notify outside it, so slaves can register or
                    // deregister during the loop without holding the lock.
                    slaveGroupingsCopy = m_controlledSlaveGroupings.ToArray();
                }

                foreach (var slaveGrouping in slaveGroupingsCopy)
                {
                    // On a mode change the slaves refresh their displayed value.
                    SetGroupingObjectServoModeState(slaveGrouping, true);
                }
            }
        }

        /// <summary>
        /// VCA Groupings will call this to register for updates to the state of this function.
        /// </summary>
        /// <param name="slaveGenericGrouping">Slave grouping (VCA) that should track Servo/Static mode state for Offset display</param>
        public void RegisterSlaveGrouping(RealVcaMasterSlaveGenericGrouping slaveGenericGrouping)
        {
            lock (m_controlledSlaveGroupings)
            {
                m_controlledSlaveGroupings.Add(slaveGenericGrouping);
            }

            // A new registrant gets the current state at once, without a display refresh. This
            // runs outside the lock.
            SetGroupingObjectServoModeState(slaveGenericGrouping, false);
        }


        /// <summary>
        /// VCA Groupings will call this to deregister for updates to the state of this function if they are about to be destroyed.
        /// </summary>
        public void DeregisterSlaveGrouping(RealVcaMasterSlaveGenericGrouping slaveGenericGrouping)
        {
            lock (m_controlledSlaveGroupings)
            {
                m_controlledSlaveGroupings.Remove(slaveGenericGrouping);
            }
        }

        /// <summary>
        /// For internal use and for VCA Grouping slaves to update their state once they have registered.
        /// </summary>
        /// <param name="genericGrouping">Grouping to inform</param>
        /// <param name="refreshDisplayValue">If true then the processing block should refresh its displayed value</param>
        private void SetGroupingObjectServoModeState(RealVcaMasterSlaveGenericGrouping genericGrouping, bool refreshDisplayValue = true)
        {
            // Reads the current value rather than m_lastStateApplied. Registration can therefore
            // see a value that UpdateHardware has not yet applied.
            genericGrouping.SetSlaveShowsMasterOffsetMode(CurrentBoolValue.BoolValue, refreshDisplayValue);
        }

    }
}
