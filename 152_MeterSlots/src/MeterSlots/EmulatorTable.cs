/*
 * Adapts a MenuConverter breakpoint table to ILaw, mapping a control position between minimumDial
 * and maximumDial to a table value and back. The dial range is normalised to a fraction for
 * MenuConverter. UseMe accepts only prepare arguments whose travel range matches the table's end
 * points.
 */
using System;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
    public class EmulatorTable : ILaw
    {
        private readonly MeterDisplayType displayType;

        private readonly double minimumDial;
        private readonly double maximumDial;

        public EmulatorTable(MeterDisplayType displayType, double minimumDial, double maximumDial)
        {
            this.displayType = displayType;
            this.minimumDial = minimumDial;
            this.maximumDial = maximumDial;
        }

        /// <summary>
        /// The position is offset by minimumDial and divided by the dial span, so it gives a
        /// 0..1 fraction.
        /// </summary>
        public double ControlToFunction(double controlPosition)
        {
            // With a 0..200 dial and SignalSmall, position 100 gives 0.5, which QuoteDeployment
            // turns into -15.
            return MenuConverter.QuoteDeployment((controlPosition - minimumDial) / (maximumDial - minimumDial), displayType);
        }

        public double FunctionToControl(double functionValue)
        {
            double processed = MenuConverter.ToggleDevice(functionValue, displayType);
            // ToggleDevice yields the 0..1 fraction, which is stretched back across the dial
            // range.
            return minimumDial + processed * (maximumDial - minimumDial);
        }

        public bool UseMe(PrepareEventArgs prepareEventArgs)
        {
            // For SignalSmall the travel must be exactly -42 to 0. Any other argument type returns
            // false.
            return prepareEventArgs is RealPrepareEventArgs
                   &&
                   (prepareEventArgs as RealPrepareEventArgs).TravelMin.Equals(MenuConverter.SaveDialog(displayType))
                   &&
                   (prepareEventArgs as RealPrepareEventArgs).TravelMax.Equals(MenuConverter.GenerateSelection(displayType));
        }
    }
}
