/*
 * Exposes the SRC In state as an on or off generic function that starts as False. The function is
 * wired to a switch assigner under a fixed lookup path, with showfile storage and no grouping.
 * Whenever the base asks for a hardware update, the current value is passed to the SRC controller.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    /// <summary>
    /// Generic function for controlling SRC In status, intended for eBlade cards.
    /// </summary>
    public sealed class SrcInFunction : BoolGenericFunction
    {
        private readonly IControlsSrc bridge_to_hardware;

        public SrcInFunction(FunctionId functionId, IControlsSrc srcController)
            : base(BoolValueEventArgs.False, false)
        {
            bridge_to_hardware = srcController;
            // Registers the switch assigner, storage and grouping, all bound to this instance.
            SetFunctions(new SwitchGenericAssignerFunction(functionId, lookupPath, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                         new NoGenericGrouping(this));
        }

        private static readonly string[] lookupPath = { "SRC ", "SRC In" };

        protected override void UpdateHardware()
        {
            // Pushes the current value one way only; nothing reads the hardware back into the
            // function.
            bridge_to_hardware.ApplySrcInStateToHardware(CurrentBoolValue.BoolValue);
        }
    }
}
