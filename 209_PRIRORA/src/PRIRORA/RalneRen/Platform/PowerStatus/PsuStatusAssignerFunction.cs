/*
 * Reports one power supply's state as a switch-style assigner function that lights its displays
 * green for good and red for bad. A switch Press counts as good and Release as bad, and callers
 * can also invoke IndicatePsuGood or IndicatePsuBad directly. SetPsuValidity marks whether the
 * supply applies to the current model. While it is invalid, OnPsuGood and OnPsuBad are not raised,
 * output validity is invalid and switch input is refused.
 */
#region

using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

#endregion

namespace PRIRORA.RalneRen.Platform.PowerStatus
{
    public class PsuStatusAssignerFunction : AssignerFunction
    {
        #region public members

        #region public methods

        public PsuStatusAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, bool allowSwitchInput = false)
            : this(name, regularity, regular, index, null, allowSwitchInput)
        {
        }

        public PsuStatusAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, LedValueEventArgs initLedValueEventArgs, bool allowSwitchInput = false)
            : base(
                name,
                regularity,
                regular,
                index,
                DisplayAs.DisplayAsSwitch,
                initLedValueEventArgs,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                /* writable */ true)
        {
            // The supply starts valid. UpdateValidity then replaces the base's InputValid with
            // InputInvalid unless switch input is allowed.
            m_allowSwitchInput = allowSwitchInput;
            m_psuValid = true;
            UpdateValidity();
        }
        #endregion

        public void SetPsuValidity(bool psuValid)
        {
            m_psuValid = psuValid;
            UpdateValidity();
        }

        #region public events
        public event EventHandler OnPsuGood;
        public event EventHandler OnPsuBad;
        #endregion

        #region protected methods
        protected override void Input(ValueEventArgs e)
        {
            // Values that are not switch events are ignored.
            if (!(e is SwitchValueEventArgs switchValueEventArgs))
            {
                return;
            }

            // Press is treated as supply good and Release as supply bad. Other switch
            // values change nothing.
            if (switchValueEventArgs.SwitchValue == SwitchEventType.Press)
            {
                IndicatePsuGood();
            }
            else if (switchValueEventArgs.SwitchValue == SwitchEventType.Release)
            {
                IndicatePsuBad();
            }
        }
        #endregion
        #endregion
        #region private members

        #region private methods
        private void UpdateValidity() // so called from constructor
        {
            // Input needs both flags, output only the supply flag. With switch input disallowed
            // and the supply valid, input is invalid but output stays valid.
            SetInputValidity(m_allowSwitchInput && m_psuValid ? InputValidity.InputValid : InputValidity.InputInvalid);
            SetOutputValidity(m_psuValid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid);
        }
        #endregion
        #region public methods

        public void IndicatePsuGood()
        {
            // Only the event depends on validity. The LED value is sent either way, so an invalid
            // supply still shows green.
            if (m_psuValid)
            {
                OnPsuGood?.Invoke(this, EventArgs.Empty);
            }

            SendToDisplays(s_psuGoodLedValue);
        }

        public void IndicatePsuBad()
        {
            if (m_psuValid)
            {
                OnPsuBad?.Invoke(this, EventArgs.Empty);
            }

            // Red is sent whether or not the supply is valid, as in IndicatePsuGood.
            SendToDisplays(s_psuBadLedValue);
        }
        #endregion

        /// <summary>
        /// Static, so every instance sends the same LedValueEventArgs objects.
        /// </summary>
        private static readonly LedValueEventArgs s_psuBadLedValue = LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, LedColourType.NotSet);
        private static readonly LedValueEventArgs s_psuGoodLedValue = LedValueEventArgs.Create(LedStatus.On, LedColourType.Green, LedColourType.NotSet);
        private bool m_psuValid;
        private readonly bool m_allowSwitchInput;
        #endregion
    }
}
