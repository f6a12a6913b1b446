using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.GenericFunctionLib.GenericStorage;


namespace PRIRORA.AudioServer.Common.CentreSectionLib
{
    /// <summary>
    /// Console-wide group lockout switch, on by default. Pushes the lockout state to every
    /// registered MasterLevelGroupLockout.
    /// </summary>
    public class GroupLockoutFunction : BoolGenericFunction
    {
        private bool m_lastStateApplied;

        /// <summary>
        /// A List with no lock and no deregister. Duplicates are kept, and a lockout registered
        /// twice is informed twice.
        /// </summary>
        private readonly List<MasterLevelGroupLockout> m_controlledGroupLockouts = new List<MasterLevelGroupLockout>();


        private static readonly BoolValueEventArgs s_initVal = BoolValueEventArgs.True;


        /// <summary>
        /// The project item type defaults to NotInProject and is passed through to the showfile
        /// storage.
        /// </summary>
        public GroupLockoutFunction(string name, AssignerRegularity regularity, int regular, int index,
                                    string[] legends, GenericStorageProjectItemType genericStorageProjectItemType = GenericStorageProjectItemType.Misc)
            : base(s_initVal, false)
        {
            // Start with stored value unchanged
            m_lastStateApplied = CurrentBoolValue.BoolValue;

            // Combo control/storage
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, legends, this),
                         new ShowfileStorageGenericStorage(this, genericStorageProjectItemType),
                         new NoGenericGrouping(this));
        }


        protected override void UpdateHardware()
        {
            var newValue = CurrentBoolValue.BoolValue;
            // Lockouts are only informed when the value actually differs from the last one
            // applied.
            if (newValue != m_lastStateApplied)
            {
                m_lastStateApplied = newValue;

                // Iterates the live list directly, unlike the servo and auto-null functions, which
                // take a copy.
                foreach (var groupLockout in m_controlledGroupLockouts)
                {
                    SetGroupLockoutState(groupLockout);
                }
            }
        }


        /// <summary>
        /// MasterLevelGroupLockout will call this to register for updates to the state of this function.
        /// </summary>
        /// <param name="groupLockout">Lockout state to inform</param>
        public void RegisterGroupLockout(MasterLevelGroupLockout groupLockout)
        {
            m_controlledGroupLockouts.Add(groupLockout);

            // A newly registered lockout immediately gets the current state.
            SetGroupLockoutState(groupLockout);
        }

        /// <summary>
        /// For internal use and for lockout objects to update themselves upon registration.
        /// </summary>
        /// <param name="lockoutObject">Lockout state we want to inform</param>
        private void SetGroupLockoutState(MasterLevelGroupLockout lockoutObject)
        {
            lockoutObject.SetMasterLockoutActive(CurrentBoolValue.BoolValue);
        }
    }
}
