/*
 * Lights a read-only LED function according to a real function's state. A control assigned to the
 * real function passes its prepare data on to the LED function. Each displayed value is then
 * judged by the supplied delegate, which selects the on value when it reports the null point and
 * the off value otherwise. Invalid output, or a display before any prepare data, also sends the
 * off value.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    public class RealToNullValueLed
    {
        /// <summary>
        /// Decides from the latest prepare data and the displayed value whether the LED should show
        /// the on value.
        /// </summary>
        public delegate bool ValueIsAtNullPointDelegate(PrepareEventArgs prepareArgs, ValueEventArgs valueArgs);
        private static readonly SeverityTraceSource s_ts = new SeverityTraceSource("RealToNullValueLed", SourceLevels.Warning);
        private readonly ReadonlyLedAssignerFunction m_ledFn;
        private readonly EventAssignerControl m_realCtrl;
        private readonly LedValueEventArgs m_onLedArgs;
        private readonly LedValueEventArgs m_offLedArgs;
        private readonly ValueIsAtNullPointDelegate m_valueIsAtNullPoint;
        /// <summary>
        /// Latest prepare data from the real control; it stays null until the first prepare event,
        /// and the display handler checks for that.
        /// </summary>
        private PrepareEventArgs m_prepareData;

        /// <summary>
        /// Builds both function ids from the same regularity, regular and index, so they differ
        /// only in name.
        /// </summary>
        public RealToNullValueLed(
            ValueIsAtNullPointDelegate valueIsAtNullPointDelegate,
            string realFunctionName,
            AssignerRegularity realFunctionRegularity,
            int realFunctionRegular,
            int realFunctionIndex,
            string ledFunctionName,
            string[] ledFunctionLegends,
            LedValueEventArgs onLedValue = null,
            LedValueEventArgs offLedValue = null)
            : this(valueIsAtNullPointDelegate,
                   new FunctionId(realFunctionName, realFunctionRegularity, realFunctionRegular, realFunctionIndex),
                   new FunctionId(ledFunctionName, realFunctionRegularity, realFunctionRegular, realFunctionIndex),
                   ledFunctionLegends,
                   onLedValue,
                   offLedValue)
        {
        }

        /// <summary>
        /// Derives the control id from the LED function's name and position, then assigns that
        /// control to the real function once the chained constructor has created it.
        /// </summary>
        public RealToNullValueLed(
            ValueIsAtNullPointDelegate valueIsAtNullPointDelegate,
            FunctionId realFunctionId,
            FunctionId ledFunctionId,
            string[] ledFunctionLegends,
            LedValueEventArgs onLedValue = null,
            LedValueEventArgs offLedValue = null)
            : this(valueIsAtNullPointDelegate,
            new ControlId($"{ledFunctionId.Name}RealToLedCon", ledFunctionId.Regularity, ledFunctionId.Regular, ledFunctionId.Index),
                  ledFunctionId,
                  ledFunctionLegends,
                  onLedValue,
                  offLedValue)
        {
            Assigner.TheAssigner.AssignById(m_realCtrl, realFunctionId);
        }

        /// <summary>
        /// Sets up the LED function and the control's handlers but does not assign the control to
        /// any function.
        /// </summary>
        public RealToNullValueLed(
            ValueIsAtNullPointDelegate valueIsAtNullPointDelegate,
            ControlId realControlId,
            FunctionId ledFunctionId,
            string[] ledFunctionLegends,
            LedValueEventArgs onLedValue = null,
            LedValueEventArgs offLedValue = null)
        {
            m_valueIsAtNullPoint = valueIsAtNullPointDelegate;
            // Without explicit values, LedValueEventArgs.On and LedValueEventArgs.Off are used.
            m_onLedArgs = onLedValue ?? LedValueEventArgs.On;
            m_offLedArgs = offLedValue ?? LedValueEventArgs.Off;
            m_ledFn = new ReadonlyLedAssignerFunction(ledFunctionId, LedStatus.On, ledFunctionLegends, LedColourType.Green);
            m_realCtrl = new EventAssignerControl(realControlId);
            m_realCtrl.PrepareChanged += this.RealControlOnPrepareChanged;
            m_realCtrl.DisplayChanged += this.RealControlOnPrepareDisplayChanged;
        }

        public FunctionId LedFunctionId => m_ledFn.Id;

        public ControlId ControlId => m_realCtrl.Id;

        private void RealControlOnPrepareChanged(object sender, PrepareEventArgs e)
        {
            HelperFunctions.PassOnPrepareData(e, m_ledFn, false, true, true, false);
            m_prepareData = e;
            // An invalid real output turns the LED off at once, without waiting for a display.
            if (e.OutputValid != OutputValidity.OutputValid)
            {
                m_ledFn.SendLedValueToDisplays(m_offLedArgs);
            }
        }

        private void RealControlOnPrepareDisplayChanged(object sender, ValueEventArgs e)
        {
            bool? valueIsAtNullPoint;
            PrepareEventArgs prepareEventArgs = m_prepareData;
            if (prepareEventArgs == null)
            {
                s_ts.TraceEvent(TraceEventType.Error, "Display called, but no prepare data available");
                // Without prepare data the delegate is not called and the LED is shown off.
                valueIsAtNullPoint = false;
            }
            else
            {
                valueIsAtNullPoint = m_valueIsAtNullPoint(prepareEventArgs, e);
            }

            m_ledFn.SendLedValueToDisplays(valueIsAtNullPoint == true ? m_onLedArgs : m_offLedArgs);
        }
    }
}
