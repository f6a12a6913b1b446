/*
 * Defines a true/false setting that starts false and can be switched through an assigner answering
 * to the command names "ASlt" and "Auto Accept Slot". The value is kept through console storage
 * and belongs to no group.
 */
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    internal class PluginLoader : BoolGenericFunction
    {
        private readonly static BoolValueEventArgs defaultValue = new(false);
        static readonly string[] commandNames = new string[] { "ASlt", "Auto Accept Slot" };

        public PluginLoader(int assignerId) : base(defaultValue, false)
        {
            // The assigner, storage and grouping objects each take this instance, so they all work
            // on this one setting.
            SetFunctions(
                new SwitchGenericAssignerFunction("Auto Accept Slot", AssignerRegularity.ExperimentScheduling, assignerId, 0, commandNames, this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }
        /// <summary>
        /// Left empty, so changing the value drives no hardware from here.
        /// </summary>
        protected override void UpdateHardware() { }
    }
}
