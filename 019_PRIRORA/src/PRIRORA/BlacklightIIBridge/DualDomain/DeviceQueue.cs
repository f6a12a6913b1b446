/*
 * Holds a text value, empty at first, as a generic function identified per board slot. It reports
 * updates by raising an event that carries only the slot number, so subscribers must read the text
 * from this object. Storage and grouping are both disabled.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    internal sealed class DeviceQueue : TextGenericFunction
    {
        private readonly int boardSlot;
        /// <summary>
        /// The alternative names for the assigner function run from shortest to longest.
        /// </summary>
        private static readonly string[] functionNames = { "BBDN", "BLB Name", "Blacklight II Bridge device name" };

        public event EventHandler<IntValueEventArgs> BlacklightIIBridgeDeviceNameSet;

        public DeviceQueue(int boardSlot)
            : base(new TextValueEventArgs(string.Empty), false)
        {
            this.boardSlot = boardSlot;

            // The board slot is part of the identity, so each slot gets its own function; the last
            // index is fixed at 0.
            FunctionId functionNodeID = new FunctionId("BlacklightIIBridgeDeviceName", AssignerRegularity.Singleton, boardSlot, 0);

            SetFunctions(new TextGenericAssignerFunction(functionNodeID, functionNames, this),
                         new NoGenericStorage(this),
                         new NoGenericGrouping(this)
            );

            // Under Talberen the assigner input is marked lost by event at construction.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.LostByEvent, true);
            }
        }

        /// <summary>
        /// The base class calls this when the value should reach the hardware; all it does here is
        /// raise the name-set event.
        /// </summary>
        protected override void UpdateHardware()
        {
            ChangeTextFile();
        }

        private void ChangeTextFile()
        {
            // Nothing happens if no handler is attached.
            BlacklightIIBridgeDeviceNameSet?.Invoke(this, new IntValueEventArgs(boardSlot));
        }
    }
}
