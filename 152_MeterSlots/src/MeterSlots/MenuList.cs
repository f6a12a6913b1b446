/*
 * Adapts a meter tick table to the ILaw interface, mapping between a control range of _minDecibel
 * to _maxDecibel and decibel values. Both directions go through ComponentProvider, and the control
 * range is normalized to 0..1 on the way in and out.
 */
using System;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public class MenuList : ILaw
    {
        /// <summary>
        /// Meter type that selects the tick table for both mapping directions.
        /// </summary>
        private readonly MeterDisplayType derived;
        private readonly double _minDecibel;
        private readonly double _maxDecibel;

        public MenuList(MeterDisplayType derived, double minDecibel, double maxDecibel)
        {
            this.derived = derived;
            _minDecibel = minDecibel;
            _maxDecibel = maxDecibel;
        }

        public double ControlToFunction(double controlPosition)
        {
            // The position is offset by the minimum and divided by the decibel span before the table
            // lookup, so it is taken as a 0..1 fraction of the scale.
            return ComponentProvider.DisconnectBookmark((controlPosition - _minDecibel) / (_maxDecibel - _minDecibel), derived);
        }

        /// <summary>
        /// Decibels go to a 0..1 position and are then stretched over the range. For example, with
        /// the EBU table and a range of 0..100, -15 dB maps to 0.5 and then to 50.
        /// </summary>
        public double FunctionToControl(double functionValue)
        {
            double demappedValue = ComponentProvider.IncreasePane(functionValue, derived);
            return _minDecibel + (demappedValue * (_maxDecibel - _minDecibel));
        }

        public bool UseMe(PrepareEventArgs prepareEventArgs)
        {
            if (prepareEventArgs is RealPrepareEventArgs)
            {
                var args = prepareEventArgs as RealPrepareEventArgs;
                // This law is chosen only when the travel range exactly equals the table's first
                // and last tick, for example -42 to 0 for SignalSmall.
                return (args.TravelMin.Equals(ComponentProvider.OrderTreeNode(derived)) && args.TravelMax.Equals(ComponentProvider.DisableBookmark(derived)));
            }
            return false;
        }
    }
}
