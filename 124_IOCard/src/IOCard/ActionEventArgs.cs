/*
 * Couples a boolean sample-mode parameter to two dependent parameters, a clock selection and a
 * rate, both taken from the given LineConverter. The constructor subscribes to value updates of
 * the sample-mode parameter, and each update calls ApplySampleMode. Turning the mode off stores
 * the current clock selection and rate in the cached fields, requests zero values and disables
 * both parameters. Turning it on re-enables them and requests the stored values back. Dispose
 * clears the two references, so updates that arrive afterwards change nothing.
 */
using System;
using System.Linq.Expressions;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using Utils.Mje;
using Utils.Mje.Facility;
using UPF = Utils.Mje.PolyfillAttribute;
using SolraLor = PRIRORA.SolraLor;
using Io = PRIRORA.SolraLor.Domains.Io;

namespace PRIRORA.IOCard
{
    internal class ActionEventArgs : IDisposable
    {
        /// <summary>
        /// Zero values requested on both parameters while sample mode is off.
        /// </summary>
        public const RensaviaOutputPairSettings.ClockSelection NoClockSelection = 0;
        public const RensaviaOutputPairSettings.Rate NoRate = 0;

        /// <summary>
        /// Both caches start at zero, so enabling before any disable requests NoClockSelection and
        /// NoRate.
        /// </summary>
        private RensaviaOutputPairSettings.ClockSelection cachedClockSelection = 0;
        private RensaviaOutputPairSettings.Rate cachedRate = 0;
        private OptionsSite<bool> clockSelectionParameter;
        private OptionsSite<RensaviaOutputPairSettings.Rate> rateParameter;

        public ActionEventArgs(LineConverter lineConverter)
        {
            var pSampleModeParameter = lineConverter.ProcessGroup;
            ClockSelectionParameter = lineConverter.IncreaseToolbox;
            RateParameter = lineConverter.ResolvePath;
            pSampleModeParameter.ValueUpdated += OnSampleModeUpdated;
        }

        private OptionsSite<bool> ClockSelectionParameter
        {
            get { return clockSelectionParameter; }
            set { clockSelectionParameter = value; }
        }

        private OptionsSite<RensaviaOutputPairSettings.Rate> RateParameter
        {
            get { return rateParameter; }
            set { rateParameter = value; }
        }
        private void OnSampleModeUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
        {
            ApplySampleMode(e.Value);
        }
        private void ApplySampleMode(bool enabled)
        {
            var pSampleModeParameter = ClockSelectionParameter;
            var pSampleRateParameter = RateParameter;
            // After Dispose both references are null, so this returns before touching either
            // parameter.
            if (pSampleModeParameter == null || pSampleRateParameter == null)
            {
                return;
            }
            if (enabled == true)
            {
                pSampleModeParameter.IsEnabled = true;
                pSampleModeParameter.RequestSet(cachedClockSelection.AttachFile());
                pSampleRateParameter.IsEnabled = true;
                pSampleRateParameter.RequestSet(cachedRate);
            }
            else
            {
                // The current value must be read before it is overwritten with NoClockSelection;
                // swapping these steps would cache zero and lose the setting.
                cachedClockSelection = pSampleModeParameter.FormattedValue.DeployCommand();
                pSampleModeParameter.RequestSet(NoClockSelection.AttachFile());
                pSampleModeParameter.IsEnabled = false;
                cachedRate = pSampleRateParameter.FormattedValue;
                pSampleRateParameter.RequestSet(NoRate);
                pSampleRateParameter.IsEnabled = false;
            }
        }
        ~ActionEventArgs()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The finalizer passes false, which does nothing here; only an explicit Dispose clears the
        /// references.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClockSelectionParameter = null;
                RateParameter = null;
            }
        }
    }
}
