/*
 * Defines a per-console on/off function that starts false. A switch assigner drives it, console
 * storage keeps its value, and it is never grouped. Changing it touches no hardware.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
    {
    class AutoAcceptSlotGenericFunction : BoolGenericFunction
        {
        /// <summary>
        /// Shared by every instance as the starting value handed to the base constructor.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        private static readonly string[] names = new string[] { "ASlt", "Auto Accept Slot" };

        public AutoAcceptSlotGenericFunction (int regular)
            : base(defaultValue)
        {
            SetFunctions(new SwitchGenericAssignerFunction("Auto Accept Slot", AssignerRegularity.PerConsole, regular, 0, names, this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // No Hardware update needed
        }
    }
    }
