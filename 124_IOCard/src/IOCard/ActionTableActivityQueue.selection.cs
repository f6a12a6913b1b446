/*
 * Keeps an output pair's clock-selection and rate parameters in step with its SrcEnabled
 * parameter. The constructor subscribes to SrcEnabled updates, and each update runs
 * UpdateClockAndRate. On false it records the current clock and rate, forces them to Internal and
 * Default, and disables them. On true it re-enables them and requests the recorded values back.
 * The two saved fields are the only state carried between updates, and Dispose unsubscribes and
 * clears the references so later events do nothing.
 */
using System;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    internal class SrcClockRateLink : IDisposable
    {
        public const RensaviaOutputPairSettings.ClockSelection DisabledClockSelection = RensaviaOutputPairSettings.ClockSelection.Internal;
        public const RensaviaOutputPairSettings.Rate DisabledRate = RensaviaOutputPairSettings.Rate.Default;
        private RensaviaOutputPairSettings.ClockSelection savedClockSelection;
        private RensaviaOutputPairSettings.Rate savedRate;
        private DeviceParameter<bool> clockSelectionParameter;
        private DeviceParameter<RensaviaOutputPairSettings.Rate> rateParameter;
        private DeviceParameter<bool> srcEnabledParameter;

        public SrcClockRateLink(RensaviaOutputPair outputPair)
        {
            var srcEnabled = outputPair.SrcEnabledParameter;
            srcEnabledParameter = srcEnabled;

            ClockSelectionParameter = outputPair.ClockEnableParameter;
            RateParameter = outputPair.RateSelectParameter;

            // Only later changes are handled: the constructor does not apply the current
            // SrcEnabled value, so clock and rate keep their state until the first update.
            srcEnabled.ValueUpdated += OnSrcEnabledUpdated;
        }

        private DeviceParameter<bool> ClockSelectionParameter { get { return clockSelectionParameter; } set { clockSelectionParameter = value; } }
        private DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter { get { return rateParameter; } set { rateParameter = value; } }

        /// <summary>
        /// Subscribed in the constructor and unsubscribed in Dispose.
        /// </summary>
        private void OnSrcEnabledUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateClockAndRate(e.Value);
        }

        private void UpdateClockAndRate(bool srcEnabled)
        {
            DeviceParameter<bool> clock = ClockSelectionParameter;
            DeviceParameter<RensaviaOutputPairSettings.Rate> rate = RateParameter;

            // After Dispose both references are null, so an update arriving late returns here
            // without touching either parameter.
            if (clock == null || rate == null)
                return;

            // Both branches call RequestSet while the parameter is enabled: enabling comes before
            // the set on true, and the set comes before disabling on false.
            if (srcEnabled)
            {
                clock.IsEnabled = true;
                // If true arrives before any false, the saved fields still hold their enum
                // defaults, and those are what get requested.
                clock.RequestSet(savedClockSelection.ToBool());
                rate.IsEnabled = true;
                rate.RequestSet(savedRate);
            }
            else
            {
                // The current values are captured before being overwritten so a later true can
                // restore them; a second false in a row would capture the forced Internal and
                // Default values instead.
                savedClockSelection = clock.FormattedValue.ToClockSelect();
                clock.RequestSet(RensaviaOutputPairSettings.ClockSelection.Internal.ToBool());
                clock.IsEnabled = false;
                savedRate = rate.FormattedValue;
                rate.RequestSet(RensaviaOutputPairSettings.Rate.Default);
                rate.IsEnabled = false;
            }
        }

        ~SrcClockRateLink()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches from the converter parameter and drops the parameter references; the finalizer
        /// path does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                var srcEnabled = srcEnabledParameter;
                if (srcEnabled != null)
                {
                    srcEnabled.ValueUpdated -= OnSrcEnabledUpdated;
                    srcEnabledParameter = null;
                }
                ClockSelectionParameter = null;
                RateParameter = null;
            }
        }
    }
}
