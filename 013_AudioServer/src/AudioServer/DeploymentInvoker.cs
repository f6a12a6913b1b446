/*
 * A DAW meter function for a stereo pair. It formats each leg from the stereo format's components
 * and forwards incoming meter level, peak hold and overload messages to the shared meter collator,
 * left messages to the left slot and right ones to the right slot.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.DawControl;
    using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
    using PRIRORA.NetworkTypes;

    internal class DeploymentInvoker : MeterDawAssignerFunction
    {
        public DeploymentInvoker(FunctionId functionId, string[] names)
            : base(functionId, names)
        {
        }

        protected override MeterSourceFormattingInfo GetLegMeterSourceFormattingInfo(int legIndex)
        {
            // Only legs 0 and 1 exist for stereo, so any other leg is logged and given leg 0's
            // formatting, which keeps the component lookup in range.
            if (legIndex < 0 || legIndex > 1)
            {
                DawAssignerFunction.s_trace.TraceEvent(TraceEventType.Error, "GetLegMeterSourceFormattingInfo given invalid leg number " + legIndex);
                legIndex = 0;
            }

            return MeterSourceFormattingInfoHelper.ToMeterSourceFormattingInfo(StandardFormats.StereoFormat.FormatComponents[legIndex]);
        }

        protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
        {
            int leftSlot = LeftMeterSlotInfo.SlotIndex;
            int rightSlot = RightMeterSlotInfo.SlotIndex;

            IntDawControlValue intValue = valueToProcess as IntDawControlValue;
            if (intValue != null)
            {
                // The int is cast unchecked to a byte, so only its low 8 bits survive; for
                // example, 300 becomes 44.
                byte value = (byte)intValue.Value;
                switch (dawControlMessage)
                {
                    // Levels go through ReplacePage and peak holds through UpdateStub; any other
                    // message carrying an int value is ignored.
                    case DawControlMessage.MetersLeft:
                        ServerTable.InsertEmulator.DawMeterManager.DawMeterDataCollator.ReplacePage(leftSlot, value);
                        break;
                    case DawControlMessage.MetersRight:
                        ServerTable.InsertEmulator.DawMeterManager.DawMeterDataCollator.ReplacePage(rightSlot, value);
                        break;
                    case DawControlMessage.MeterPeakHoldLeft:
                        ServerTable.InsertEmulator.DawMeterManager.DawMeterDataCollator.UpdateStub(leftSlot, value);
                        break;
                    case DawControlMessage.MeterPeakHoldRight:
                        ServerTable.InsertEmulator.DawMeterManager.DawMeterDataCollator.UpdateStub(rightSlot, value);
                        break;
                }

                // Returning here keeps an int value from reaching the bool checks below.
                return;
            }

            // Overload states arrive as bools; value types other than int and bool are dropped
            // without a log.
            BoolDawControlValue boolValue = valueToProcess as BoolDawControlValue;
            if (boolValue != null)
            {
                switch (dawControlMessage)
                {
                    case DawControlMessage.MeterOverloadLeft:
                        ServerTable.InsertEmulator.DawMeterManager.DawMeterDataCollator.InsertEmulator(leftSlot, boolValue.Value);
                        break;
                    case DawControlMessage.MeterOverloadRight:
                        ServerTable.InsertEmulator.DawMeterManager.DawMeterDataCollator.InsertEmulator(rightSlot, boolValue.Value);
                        break;
                }
            }
        }
    }
}
