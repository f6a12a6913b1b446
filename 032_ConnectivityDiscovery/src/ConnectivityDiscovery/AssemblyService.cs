/*
 * Defines an on/off setting labelled "Auto Accept Slot" that starts off, by passing the base class
 * a switch assigner, a console storage and a no-grouping part, each bound to this instance.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    internal class AssemblyService : BoolGenericFunction
    {
        /// <summary>
        /// One static args object holding false serves as the starting value for every instance.
        /// </summary>
        private static readonly BoolValueEventArgs keywordsEnabled = new BoolValueEventArgs(false);
        /// <summary>
        /// Both strings go to the assigner as its category set.
        /// </summary>
        private static readonly string[] categorySet = new string[] { "ASlt", "Auto Accept Slot" };

        /// <summary>
        /// The lockCache value is forwarded only to the switch assigner.
        /// </summary>
        public AssemblyService(int lockCache)
            : base(keywordsEnabled, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(
                              "Auto Accept Slot", 
                              AssignerRegularity.Stats,
                              lockCache, 
                              ToggleButtonValue.off, 
                              categorySet, 
                              this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
