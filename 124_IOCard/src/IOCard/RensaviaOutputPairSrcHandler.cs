/*
 * Parks an output pair's clock and rate while its SRC is off and brings them back when SRC is
 * switched on again. It subscribes to the pair's SrcEnabled updates. On false it saves the current
 * clock and rate, requests the defaults and disables both parameters. On true it re-enables them
 * and requests the saved values. The saved values live only in this object, and Dispose removes
 * the subscription and drops the parameter references, after which late updates are ignored.
 */
using System;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using MYOUTPUTENUM = PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection;
using MYOUTPUTRATEENUM = PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate;

namespace PRIRORA.IOCard
{
    internal class RensaviaOutputPairSrcHandler : IDisposable
    {
        public const MYOUTPUTENUM DefaultClock = default(MYOUTPUTENUM);

        public const MYOUTPUTRATEENUM DefaultRate = default(MYOUTPUTRATEENUM);

        /// <summary>
        /// These hold the values captured at the last switch-off. Until then they are the enum
        /// defaults, so a true update with no earlier false requests DefaultClock and DefaultRate.
        /// </summary>
        private MYOUTPUTENUM savedClock;
        private MYOUTPUTRATEENUM savedRate;

        private RensaviaOutputPair pair;

        private DeviceParameter<bool> clockSelectionParameter;

        private DeviceParameter<MYOUTPUTRATEENUM> rateParameter;

        public RensaviaOutputPairSrcHandler(RensaviaOutputPair outputPair)
        {
            pair = outputPair;
            var srcEnabled = outputPair.SrcEnabledParameter;
            ClockSelectionParameter = outputPair.ClockParameter;
            RateParameter = outputPair.RateParameter;

            // The current SRC state is not applied here, so nothing changes until the first update
            // arrives.
            srcEnabled.ValueUpdated += OnSrcEnabledUpdated;
        }

        private DeviceParameter<bool> ClockSelectionParameter { get { return clockSelectionParameter; } set { clockSelectionParameter = value; } }

        private DeviceParameter<MYOUTPUTRATEENUM> RateParameter { get { return rateParameter; } set { rateParameter = value; } }

        private void OnSrcEnabledUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateSrcState(e.Value);
        }

        private void UpdateSrcState(bool srcEnabled)
        {
            var clock = ClockSelectionParameter;
            var rate = RateParameter;

            // Both references are nulled by Dispose, so an update that arrives afterwards does
            // nothing.
            if (clock == null || rate == null) return;

            if (srcEnabled)
            {
                // The parameter is enabled before the saved value is requested, and in the false
                // branch the default is requested before disabling. Writes therefore only happen
                // while the parameter is enabled.
                clock.IsEnabled = true;
                clock.RequestSet(savedClock.ToBool());

                rate.IsEnabled = true;
                rate.RequestSet(savedRate);
            }
            else
            {
                // With two false updates in a row, the second save reads whatever the parameters
                // hold at that point and replaces the values saved first.
                savedClock = clock.FormattedValue.ToClockSelect();
                clock.RequestSet(DefaultClock.ToBool());
                clock.IsEnabled = false;

                savedRate = rate.FormattedValue;
                rate.RequestSet(DefaultRate);
                rate.IsEnabled = false;
            }
        }

        /// <summary>
        /// The finalizer passes false and touches no managed state. The event subscription on
        /// srcEnabled is removed by Dispose.
        /// </summary>
        ~RensaviaOutputPairSrcHandler() { Dispose(false); }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (pair != null)
                {
                    // pair is nulled here, so calling Dispose again skips the unsubscribe.
                    pair.SrcEnabledParameter.ValueUpdated -= OnSrcEnabledUpdated;
                    pair = null;
                }
                ClockSelectionParameter = null;
                RateParameter = null;
            }
        }
    }
}
