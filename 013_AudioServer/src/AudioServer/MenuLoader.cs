/*
 * Exposes a PrimarySourceExpanderTimeConstant enum setting that defaults to Hybrid, with the
 * assigner labels "Time" and "Time Constant". It uses snapshot storage in the settings object's
 * section and master/slave linking, and a hardware update calls OrderSolution on that settings
 * object.
 */
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class MenuLoader : EnumGenericFunction<PrimarySourceExpanderTimeConstant>
    {
        private readonly PluginSettings storeParser;
        /// <summary>
        /// Public and shared, holding the Hybrid default passed to the base constructor.
        /// </summary>
        public static readonly EnumValueEventArgs<PrimarySourceExpanderTimeConstant> firstCancel = new EnumValueEventArgs<PrimarySourceExpanderTimeConstant>(PrimarySourceExpanderTimeConstant.Hybrid);
        private static readonly string[] _callingProc = {"Time", "Time Constant"};

        public MenuLoader(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, PluginSettings valuesPosition)
            : base(firstCancel)
        {
            // Must be assigned before SetFunctions, whose snapshot storage reads
            // storeParser.AutoSection and would otherwise hit a null field.
            this.storeParser = valuesPosition;
            base.SetFunctions(
                new EnumGenericAssignerFunction<PrimarySourceExpanderTimeConstant>(activeSession, parentLock, optionsCache, managerCollection, _callingProc, this),
                new SnapshotStorageGenericStorage(this, storeParser.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            storeParser.OrderSolution();
        }
    }
}
