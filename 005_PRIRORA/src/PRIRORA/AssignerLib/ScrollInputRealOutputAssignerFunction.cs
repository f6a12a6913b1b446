using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// A fader that ouputs an absolute real value and takes scroll wheel input - for soft fader wheel controllers
    /// </summary>
    public class ScrollInputRealOutputAssignerFunction : RealAssignerFunction
    {
        // ReSharper disable once MemberCanBePrivate.Global
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource($"{nameof(ScrollInputRealOutputAssignerFunction)}", SourceLevels.Warning);
        // keep our own tracking variable as the display fader may not be what we are showing
        private double currentValue;

        /// <summary>
        /// Input is valid, unlike the read-only real function, so scroll deltas are accepted.
        /// </summary>
        public ScrollInputRealOutputAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            DisplayAs displayAs, double initialValue, double minValue, double maxValue,
            string[] legends = null)
            : base(name, regularity, regular, index, displayAs, initialValue, minValue, maxValue, inputValid: InputValidity.InputValid)
        {
            currentValue = initialValue;
            if (legends != null)
            {
                // add some legends
                AddLegends(legends);
            }
        }

        /// <summary>
        /// Process the input
        /// </summary>
        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            // Only scroll deltas are handled; any other args are logged and ignored, leaving the
            // value unchanged.
            if (e is not ScrollValueEventArgs scrollEventArgs)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"Input received unexpected args {e}. Expected ScrollValueEventArgs args");
                return;
            }

            // remember the input add the delta from the input and range
            var newCurrentValue = currentValue + scrollEventArgs.ScrollValue;
            // Limited to the range each time, so scrolling past a limit does not build up. E.g. 9
            // + 3 in 0..10 gives 10, and -1 then gives 9.
            currentValue = newCurrentValue.RangeLimit(MinValue, MaxValue);

            // send it out
            SendToDisplays(new RealValueEventArgs(currentValue));
        }

        /// <summary>
        /// Update the value and min and max
        /// </summary>
        public void UpdateValueAndMinMax(int newValue, double min, double max)
        {
            // don't range check yet as if this is a circular fader, the old max and min may not have changed
            currentValue = newValue;

            // need to apply now as value may not be in range
            if (currentValue < min)
            {
                // E.g. new value -5 with min 0 gives 0.
                currentValue = min;
            }

            if (currentValue > max)
            {
                // E.g. new value 15 with max 10 gives 10.
                currentValue = max;
            }

            // send it out
            SendToDisplays(new RealValueEventArgs(currentValue));

            // update the min and max
            UpdateMinMax(min, max);
        }

        /// <summary>
        /// Ensures the prepare data is the scroll subtype before the base fills in the shared real
        /// fields.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (PrepareData is not SendScrollReceiveRealPrepareEventArgs)
            {
                PrepareData = new SendScrollReceiveRealPrepareEventArgs();
            }

            base.CollatePrepareData();
        }

    }
}
