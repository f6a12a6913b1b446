/*
 * Exposes a boolean switch that starts off, with the assigner labels "EAct" and "Ext/Default Input
 * Always Active". It is saved through showfile storage as a hardware item and linked through
 * master/slave grouping, and its hardware update calls OpenDisk on the token given to the
 * constructor.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AddinAttribute : BoolGenericFunction
    {
        private readonly ComponentToken currentUri;
        /// <summary>
        /// Shared false value handed to the base constructor as the initial state.
        /// </summary>
        private static readonly BoolValueEventArgs _callingProc = BoolValueEventArgs.False;

        public AddinAttribute(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, ComponentToken valuesPosition)
            : base(_callingProc, false)
        {
            base.SetFunctions(
                new SwitchGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection, new[] {"EAct", "Ext/Default Input Always Active"}, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.HardwareInteligence),
                new LinkToMasterSlaveGenericGrouping(this));
            this.currentUri = valuesPosition;
        }

        protected override void UpdateHardware()
        {
            currentUri.OpenDisk();
        }
    }
}
