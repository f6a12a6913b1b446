/*
 * Builds the assigner functions for calibrating one analogue meter on a tile: a calibration point
 * selector, nudge up and nudge down switches, and a read-only meter showing the selected point's
 * level. Selecting a point stores its index, echoes it to displays and sends that point's level to
 * the meter function. Each nudge queues two device messages, an adjustment for the selected point
 * followed by a save. The selected index is the shared state read by the nudges and the level
 * update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TelviLor;
using PRIRORA.TempestSerialProtocol;

namespace PRIRORA.DeviceManagement
{
    public class TileAnalogueMeterCalibrator
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TileAnalogueMeterCalibrator", SourceLevels.Information);
        private readonly PriroraDevice mDevice;
        private readonly int mMeterSlot;
        private readonly IntAssignerFunction mCalibrationMeterSelectIntAssignerFunction;
        /// <summary>
        /// Must hold at least one level, because the constructor reads the first and last entries;
        /// levels may descend, which makes the meter function inverted.
        /// </summary>
        private readonly IReadOnlyList<double> mCalibrationPointLevels;
        private readonly ReadonlyRealAssignerFunction mCalibrationMeterReadonlyRealAssignerFunction;
        /// <summary>
        /// Index of the selected calibration point; it is also sent, cast to a byte, in each nudge
        /// message.
        /// </summary>
        private int mCalibrationMeterSelectInt;

        public TileAnalogueMeterCalibrator(PriroraDevice device, AssignerRegularity tileRegularity, int tileRegular, int meterIndex, IReadOnlyList<double> calibrationPointLevels, bool skipFirstCalibrationPoint)
        {
            mDevice = device;
            mMeterSlot = meterIndex;
            // Skipping the first point makes index 1 the lowest selectable point. Note that
            // SelectCalibrationPoint accepts any index within the calibration point levels.
            var initialCalibrationMeterSelectIntAssignerFunction = skipFirstCalibrationPoint ? 1 : 0;
            mCalibrationMeterSelectInt = initialCalibrationMeterSelectIntAssignerFunction;

            // The selector starts at the initial index and ranges from it to the last level index;
            // changes reach SelectCalibrationPoint.
            mCalibrationMeterSelectIntAssignerFunction = new EventIntAssignerFunction(
                "CalibrationSelectedMeter",
                tileRegularity, tileRegular, meterIndex,
                SelectCalibrationPoint,
                DisplayAs.DisplayAsSwitch,
                mCalibrationMeterSelectInt,
                initialCalibrationMeterSelectIntAssignerFunction, calibrationPointLevels.Count - 1
            );

            // The nudge switch objects are not kept in fields; their callbacks capture this
            // instance and nudge by +1 or -1.
            new LedEventTriggerSwitchAssignerFunction(
                "NudgeMeterCalibrationUp",
                tileRegularity, tileRegular, meterIndex,
                new[] { "+", "Meter Cal +", "Meter Calibration +" },
                () => NudgeCalibrationPoint(+1)
            );

            new LedEventTriggerSwitchAssignerFunction(
                "NudgeMeterCalibrationDown",
                tileRegularity, tileRegular, meterIndex,
                new[] { "-", "Meter Cal -", "Meter Calibration -" },
                () => NudgeCalibrationPoint(-1)
            );


            mCalibrationPointLevels = calibrationPointLevels;
            var calibrationPointMinValue = mCalibrationPointLevels[0];
            var calibrationPointMaxValue = mCalibrationPointLevels[mCalibrationPointLevels.Count - 1];
            // Inverted when the levels descend. For levels {10, 5, 0}, the first level is 10 and
            // the last is 0, so the range is passed as 0 to 10 with the inversion flag set.
            var isValueInverted = calibrationPointMaxValue < calibrationPointMinValue;
            mCalibrationMeterReadonlyRealAssignerFunction = new ReadonlyRealAssignerFunction(
                "MeterCalibrationLevel",
                tileRegularity, tileRegular, meterIndex,
                DisplayAs.DisplayAsMeter,
                calibrationPointMinValue, isValueInverted ? calibrationPointMaxValue : calibrationPointMinValue, isValueInverted ? calibrationPointMinValue : calibrationPointMaxValue,
                new[] { "Cal", "Cal Level", "Calibration Level" }, isValueInverted);
            // Shows the initially selected point's level straight away; with
            // skipFirstCalibrationPoint set, that is the level at index 1.
            UpdateMeterCalibrationLevelFunction();
        }

        /// <summary>
        /// Static builder for the calibration-active toggle; it belongs to no calibrator instance
        /// and nothing is stored.
        /// </summary>
        public static void BuildCalibrationActiveFunction(AssignerRegularity regularity, int regular, int index)
        {
            new ToggleSwitchFunction(
                "MeterCalibrationActive",
                regularity,
                regular, index,
                new[] { "Cal", "Meter Cal Active", "Meter Calibration Active" }
            );
        }

        private void SelectCalibrationPoint(int calibrationPointIndex)
        {
            // Any index within the calibration point levels is accepted here.
            if (calibrationPointIndex >= 0 && calibrationPointIndex < mCalibrationPointLevels.Count)
            {
                mCalibrationMeterSelectInt = calibrationPointIndex;

                // Echoes the accepted index so the selector's displays show it.
                mCalibrationMeterSelectIntAssignerFunction.SendToDisplays(new IntValueEventArgs(mCalibrationMeterSelectInt));
                UpdateMeterCalibrationLevelFunction();
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    $"SelectedCalibrationPointChanged called with invalid point index {calibrationPointIndex}"
                );
            }
        }

        private void NudgeCalibrationPoint(sbyte calibrationDelta)
        {
            TraceSource.TraceEvent(
                TraceEventType.Verbose,
                $"Nudging calibration point {mCalibrationMeterSelectInt} by {calibrationDelta}"
            );
            // First message: meter slot, selected point index and signed delta, one byte each.
            var txMessage = TxMessage.Allocate(93);
            txMessage.AddByte((byte)mMeterSlot);
            txMessage.AddByte((byte)mCalibrationMeterSelectInt);
            txMessage.AddSByte(calibrationDelta);
            txMessage.End();
            mDevice.QueueForSend($"{nameof(TileAnalogueMeterCalibrator)}.USB_CALIBRATE_COMP_METER_POSITION", txMessage);

            // "0xFF" Save command
            txMessage = TxMessage.Allocate(93);
            txMessage.AddByte(0xFF);
            txMessage.End();
            mDevice.QueueForSend($"{nameof(TileAnalogueMeterCalibrator)}.USB_CALIBRATE_COMP_METER_POSITION.SAVE", txMessage);
        }

        private void UpdateMeterCalibrationLevelFunction()
        {
            var calibrationMeterSelectInt = mCalibrationMeterSelectInt;
            // Guards the level lookup; a one-level list with the first point skipped starts at
            // index 1 and lands in the error branch.
            if (calibrationMeterSelectInt >= 0 && calibrationMeterSelectInt < mCalibrationPointLevels.Count)
            {
                var calibrationPointLevel = mCalibrationPointLevels[calibrationMeterSelectInt];
                mCalibrationMeterReadonlyRealAssignerFunction.SendValue(calibrationPointLevel);
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    $"{nameof(UpdateMeterCalibrationLevelFunction)}: " +
                    $"currently selected meter point index {calibrationMeterSelectInt} isn't valid."
                );
            }
        }
    }
}
