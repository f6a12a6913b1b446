/*
 * Ties an output pair's clock and rate parameters to its SrcEnabled parameter. When SRC turns off,
 * it saves the current clock and rate, requests their defaults and disables both. When SRC turns
 * on, it re-enables both and requests the saved values. The constructor subscribes and keeps an
 * unsubscribe closure, and Dispose runs it and clears the parameter references so late calls do
 * nothing.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using NetworkTypes.IODevice;
    using System;
    using SolraLor;

    internal class SrcDependentParameters : IDisposable
    {
        /// <summary>
        /// Both defaults are the enum zero value; DefaultRate therefore equals the literal 0
        /// requested for rate below.
        /// </summary>
        public const RensaviaOutputPairSettings.ClockSelection DefaultClockSelection = default(RensaviaOutputPairSettings.ClockSelection);
        public const RensaviaOutputPairSettings.Rate DefaultRate = default(RensaviaOutputPairSettings.Rate);

        #region fallback storage

        /// <summary>
        /// These start at the enum defaults, so turning SRC on before it was ever off restores the
        /// default clock and rate.
        /// </summary>
        private RensaviaOutputPairSettings.ClockSelection savedClockSelection;
        private RensaviaOutputPairSettings.Rate savedRate;

        #endregion

        #region Parameters to control based on SRC enabled state

        private DeviceParameter<bool> clockSelectionParameter;
        private DeviceParameter<RensaviaOutputPairSettings.Rate> rateParameter;
        /// <summary>
        /// Captures the srcEnabled local, so unsubscribing needs no reference to the output pair.
        /// </summary>
        private Action unsubscribeSrcEnabled;

        private DeviceParameter<bool> ClockSelectionParameter
        {
            get { return this.clockSelectionParameter; }
            set { this.clockSelectionParameter = value; }
        }

        private DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter
        {
            get { return this.rateParameter; }
            set { this.rateParameter = value; }
        }

        #endregion

        public SrcDependentParameters(RensaviaOutputPair outputPair)
        {
            var srcEnabled = outputPair.SrcEnabledParameter;

            this.ClockSelectionParameter = outputPair.ClockParameter;
            this.RateParameter = outputPair.RateParameter;

            srcEnabled.ValueUpdated += this.OnSrcEnabledUpdated;
            this.unsubscribeSrcEnabled = () => srcEnabled.ValueUpdated -= this.OnSrcEnabledUpdated;
        }

        /// <summary>
        /// Unsubscribed on Dispose; a call that still arrives returns early because the
        /// parameters are null.
        /// </summary>
        private void OnSrcEnabledUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            this.ApplySrcEnabled(e.Value);
        }

        private void ApplySrcEnabled(bool srcEnabled)
        {
            var clockSelectionParameter = this.ClockSelectionParameter;
            var rateParameter = this.RateParameter;

            // Both are null after Dispose, which makes a late event a no-op.
            if (null == clockSelectionParameter || null == rateParameter)
                return;

            if (srcEnabled)
            {
                clockSelectionParameter.IsEnabled = true;
                clockSelectionParameter.RequestSet(this.savedClockSelection.ToBool());

                rateParameter.IsEnabled = true;
                rateParameter.RequestSet(this.savedRate);
                return;
            }

            // Saves before the default request, so the value kept is the one in use while SRC was
            // on. For example, a rate of Y is saved, 0 is requested, and Y is requested again when
            // SRC turns back on.
            this.savedClockSelection = clockSelectionParameter.FormattedValue.ToClockSelect();
            clockSelectionParameter.RequestSet(DefaultClockSelection.ToBool());
            clockSelectionParameter.IsEnabled = false;

            this.savedRate = rateParameter.FormattedValue;
            rateParameter.RequestSet(0);
            rateParameter.IsEnabled = false;
        }

        /// <summary>
        /// Dispose(false) returns at once, so the finalizer releases nothing.
        /// </summary>
        ~SrcDependentParameters()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Taken and cleared before the call, so repeated Dispose calls unsubscribe only once.
            var unsubscribe = this.unsubscribeSrcEnabled;
            this.unsubscribeSrcEnabled = null;
            if (null != unsubscribe)
                unsubscribe();

            this.ClockSelectionParameter = null;
            this.RateParameter = null;
        }
    }
}
