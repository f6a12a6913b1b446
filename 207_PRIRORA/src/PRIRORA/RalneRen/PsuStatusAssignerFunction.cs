using System;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// An assigner function for PSU Power status.
    /// Inputs can cause a raise of the PSU Good/PSU Bad events.
    /// The values of PSU Good/PSU Bad are rendered to the LED display.
    /// </summary>
    public class PsuStatusAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Fixed at construction; when false, input stays invalid whatever the PSU validity.
        /// </summary>
        private readonly bool _mAllowSwitchInput;
        private bool _mPsuValid;
        private EventHandler _mOnPsuGood;
        private EventHandler _mOnPsuBad;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">
        /// Assigner function name without the index
        /// </param>
        /// <param name="regularity">
        /// Fixed, switch or variable
        /// </param>
        /// <param name="regular">
        /// Integer id - fixed value, switch number or variable which controls the display
        /// </param>
        /// <param name="index">
        /// Index
        /// </param>
        /// <param name="allowSwitchInput">
        /// Allow switch input to indicate PSU good/bad.
        /// Only useful for demoing via console switches.
        /// </param>
        public PsuStatusAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, bool allowSwitchInput = false)
            : this(name, regularity, regular, index, null, allowSwitchInput)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">
        /// Assigner function name without the index
        /// </param>
        /// <param name="regularity">
        /// Fixed, switch or variable
        /// </param>
        /// <param name="regular">
        /// Integer id - fixed value, switch number or variable which controls the display
        /// </param>
        /// <param name="index">
        /// Index
        /// </param>
        /// <param name="initLedValueEventArgs">
        /// Initial value
        /// </param>
        /// <param name="allowSwitchInput">
        /// Allow switch input to indicate PSU good/bad.
        /// Only useful for demoing via console switches.
        /// </param>
        public PsuStatusAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            LedValueEventArgs initLedValueEventArgs, bool allowSwitchInput = false)
            : base(
                name, regularity, regular, index, DisplayAs.DisplayAsSwitch, initLedValueEventArgs, InputValidity.InputValid,
                OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
        {
            _mAllowSwitchInput = allowSwitchInput;
            // Starts valid so that both validity flags are set to a known state before
            // PowerStatusManager applies the model.
            _mPsuValid = true;
            UpdateValidity();
        }

        private void UpdateValidity()
        {
            // Input is accepted only when switch input is allowed and the PSU is valid; output
            // validity depends on PSU validity alone.
            SetInputValidity((_mAllowSwitchInput && _mPsuValid) ? InputValidity.InputValid : InputValidity.InputInvalid, true);
            SetOutputValidity(_mPsuValid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);
        }

        /// <summary>
        /// Whether or not to enable use of this PSU status
        /// </summary>
        /// <param name="psuValid"></param>
        public void SetPsuValidity(bool psuValid)
        {
            _mPsuValid = psuValid;
            UpdateValidity();
        }

        /// <summary>
        /// Shared LED values: white for good, amber for bad.
        /// </summary>
        private static readonly LedValueEventArgs PsuGoodLed = LedValueEventArgs.Create(LedStatus.On, LedColourType.White, LedColourType.NotSet);
        private static readonly LedValueEventArgs PsuBadLed = LedValueEventArgs.Create(LedStatus.On, LedColourType.Orange, LedColourType.NotSet);

        /// <summary>
        /// Allows registration of an event to be invoked when PSU is good
        /// </summary>
        public event EventHandler OnPsuGood
        {
            add
            {
                // Lock-free add: retry the combine until no other thread has changed the delegate
                // between the read and the exchange.
                EventHandler handler = _mOnPsuGood;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler combined = (EventHandler)Delegate.Combine(assumed, value);
                    handler = Interlocked.CompareExchange(ref _mOnPsuGood, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                // Lock-free remove using the same compare-and-swap retry as add; removing a
                // handler that is not subscribed leaves the list unchanged.
                EventHandler handler = _mOnPsuGood;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler combined = (EventHandler)Delegate.Remove(assumed, value);
                    handler = Interlocked.CompareExchange(ref _mOnPsuGood, combined, assumed);
                }
                while (handler != assumed);
            }
        }

        /// <summary>
        /// Allows registration of an event to be invoked when PSU is bad
        /// </summary>
        public event EventHandler OnPsuBad
        {
            add
            {
                EventHandler handler = _mOnPsuBad;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler combined = (EventHandler)Delegate.Combine(assumed, value);
                    handler = Interlocked.CompareExchange(ref _mOnPsuBad, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                EventHandler handler = _mOnPsuBad;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler combined = (EventHandler)Delegate.Remove(assumed, value);
                    handler = Interlocked.CompareExchange(ref _mOnPsuBad, combined, assumed);
                }
                while (handler != assumed);
            }
        }

        /// <summary>
        /// Respond to a switch input
        /// </summary>
        /// <param name="switchValueEventArgs"></param>
        protected override void Input(ValueEventArgs switchValueEventArgs)
        {
            SwitchValueEventArgs switchValueEventArgsS;
            // Non-switch values are ignored; only On and Off switch states map to good and bad.
            if ((switchValueEventArgsS = switchValueEventArgs as SwitchValueEventArgs) == null) return;
            if (switchValueEventArgsS.SwitchValue == SwitchEventType.On)
            {
                IndicatePsuGood();
                return;
            }
            if (switchValueEventArgsS.SwitchValue == SwitchEventType.Off)
            {
                IndicatePsuBad();
            }
        }

        /// <summary>
        /// Indicate that the PSU is good
        /// </summary>
        public void IndicatePsuGood()
        {
            // Subscribers are told only for a valid PSU, but the LED below is updated in every
            // case.
            if (_mPsuValid)
            {
                // A local copy, so a handler removed on another thread between the check and
                // the call cannot leave a null delegate to invoke.
                EventHandler handler = _mOnPsuGood;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            SendToDisplays(PsuGoodLed);
        }

        /// <summary>
        /// Indicate that the PSU is bad
        /// </summary>
        public void IndicatePsuBad()
        {            
            // As with good: events only for a valid PSU, while the display always shows amber.
            if (_mPsuValid)
            {
                EventHandler handler = _mOnPsuBad;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            SendToDisplays(PsuBadLed);
        }
    }
}
