/*
 * One mute-group master switch: a boolean function that starts false, with a console-wide switch
 * assigner, snapshot storage tied to the parent's AutoSection, and master/slave grouping.
 * ToggleLine resets a master that has no slaves, and in either case it marks the input valid.
 */
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class NodeSerializer : BoolGenericFunction
    {
        #region Constructors

        public NodeSerializer(int regular, DockingPaneLoader parent) : 
            base(BoolValueEventArgs.False, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction("MuteGroupingMasterSwitch",
                AssignerRegularity.PerConsole, 0, regular, StandardLegends.MuteLegends, this),
                new SnapshotStorageGenericStorage(this, parent.AutoSection),
                new BoolRelativeMasterSlaveGenericGrouping(this));

            _regular = regular;
            _parent = parent;
            GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
        }
        #endregion

        /// <summary>
        /// The switch drives no hardware of its own.
        /// </summary>
        protected override void UpdateHardware()
        {
        }



        #region

        public void ToggleLine()
        {
            var grouping = GenericGrouping as MasterSlaveGenericGrouping;
            // If the grouping is not master/slave, nothing happens at all.
            if (grouping != null)
            {
                if (grouping.GetSlaveFunctions().Count <= 0) // i.e. standalone
                {
                    GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
                    // Clears the switch to false before the matching cue mementos are dropped.
                    SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);

                    var storage = GenericStorage as SnapshotStorageGenericStorage;
                    if (storage != null)
                    {
                        // Builds a memento for this storage with a false value and removes every
                        // cue memento with the same identity.
                        Singleton<CueManager>.Instance.RemoveAllMementosWhichMatchThisMementosIdentity(new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento(storage, BoolValueEventArgs.False));
                    }
                }
                else            // in a group
                {
                    // A grouped master keeps its value; only its input validity is reasserted.
                    GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
                }
            }
        }
        #endregion

        #region Member data

        private readonly int _regular;
        private readonly DockingPaneLoader _parent;

        #endregion


    }
}
