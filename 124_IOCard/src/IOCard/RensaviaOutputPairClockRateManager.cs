/*
 * Ties an output pair's clock and rate to its source-enabled parameter: when source-enabled
 * becomes false, the current clock and rate are saved, set to their defaults and the parameters
 * disabled; when it becomes true, they are enabled again and the saved values requested. The
 * manager keeps references to the pair's clock and rate parameters until Dispose clears them,
 * after which source-enabled updates are ignored.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.IOCard;

namespace PRIRORA.IOCard
{
    internal class RensaviaOutputPairClockRateManager : IDisposable
    {
        public const RensaviaOutputPairSettings.ClockSelection DefaultClockSelection = default(RensaviaOutputPairSettings.ClockSelection);
        public const RensaviaOutputPairSettings.Rate DefaultRate = default(RensaviaOutputPairSettings.Rate);

        /// <summary>
        /// Hold the values from the last disable; until one happens they are the enums' zero
        /// values, so an enable before any disable requests the defaults.
        /// </summary>
        private RensaviaOutputPairSettings.ClockSelection savedClockSelection;
        private RensaviaOutputPairSettings.Rate savedRate;
        private DeviceParameter<bool> clockSelectionParameter;
        private DeviceParameter<RensaviaOutputPairSettings.Rate> rateParameter;

        public RensaviaOutputPairClockRateManager(
            RensaviaOutputPair   outputPair)
        {
            DeviceParameter<bool> rensaviaOutputPairSrc =
                outputPair.SrcEnabledParameter;

            ClockSelectionParameter = outputPair.ClockParameter;
            RateParameter   = outputPair.RateParameter;

            rensaviaOutputPairSrc.ValueUpdated += OnSrcEnabledUpdated;
        }

        private DeviceParameter<bool> ClockSelectionParameter
        {
            get { return clockSelectionParameter; }
            set { clockSelectionParameter = value; }
        }

        private DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter
        {
            get { return rateParameter; }
            set { rateParameter = value; }
        }

        private void OnSrcEnabledUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateClockAndRate(e.Value);
        }

        private void UpdateClockAndRate(bool srcEnabled)
        {
            var ch = ClockSelectionParameter;
            var rp = RateParameter;

            // Both are null after Dispose(true), so later source-enabled updates change nothing.
            if (ch == null || rp == null)
                return;

            if (srcEnabled)
            {
                // Each parameter is enabled before its restore request, the reverse of the disable
                // path, where the default is requested before disabling.
                ch.IsEnabled = true;
                ch.RequestSet(savedClockSelection.ToBool());

                rp.IsEnabled = true;
                rp.RequestSet(savedRate);
            }
            else
            {
                // Read before the default is requested, or the default would be saved; with rate
                // X, disabling saves X and requests DefaultRate, and a later enable requests X
                // again.
                savedClockSelection = ch.FormattedValue.ToClockSelect();
                ch.RequestSet(DefaultClockSelection.ToBool());
                ch.IsEnabled = false;

                savedRate = rp.FormattedValue;
                rp.RequestSet(DefaultRate);
                rp.IsEnabled = false;
            }
        }

        /// <summary>
        /// Allows an <see cref="RensaviaOutputPairClockRateManager"/> to clean up after itself.
        /// </summary>
        ~RensaviaOutputPairClockRateManager()            
        {
            // Passes false, so the finalizer clears no references.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClockSelectionParameter = null;
                RateParameter           = null;
            }
        }
    }
}
