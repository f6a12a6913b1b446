namespace PRIRORA.IOCard
{
    using System;
    using PRIRORA.IOCard;
    using IODevice = PRIRORA.IODevice;
    using SolraLor = PRIRORA.SolraLor;
    using NetworkTypes = PRIRORA.NetworkTypes;
    
    /// <summary>
    /// Provides for synchronization of <see cref="RensaviaOutputPair.Settings"/>.<see cref="NetworkTypes.IODevice.RensaviaOutputPairSettings.RateSelection">RateSelection</see> 
    /// and <see cref="RensaviaOutputPair.Settings"/>.<see cref="NetworkTypes.IODevice.RensaviaOutputPairSettings.Clock">Clock</see>
    /// with <see cref="RensaviaOutputPair.Settings"/>.<see cref="NetworkTypes.IODevice.RensaviaOutputPairSettings.SrcEnabled">SrcEnabled</see>.
    /// </summary>
    internal class RensaviaOutputPairSync : IDisposable
    {
        /// <summary>
        /// Holds the default clock setting to be applied when <see cref="RensaviaOutputPair.Settings"/>.<see cref="NetworkTypes.IODevice.RensaviaOutputPairSettings.SrcEnabled">SrcEnabled</see> 
        /// is false.
        /// </summary>
        public const NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection clockOnConnectionDefault = default(NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection);
        
        /// <summary>
        /// Holds the default rate setting to be applied when <see cref="RensaviaOutputPair.Settings"/>.<see cref="NetworkTypes.IODevice.RensaviaOutputPairSettings.SrcEnabled">SrcEnabled</see> 
        /// is false.
        /// </summary>
        public const NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate rateOnConnectionDefault = default(NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate);

        /// <summary>
        /// These hold the values to restore when the source is enabled again. They start at the
        /// defaults, so the first restore applies the defaults.
        /// </summary>
        private NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection clockOnConnection = clockOnConnectionDefault;
        private NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate rateOnConnection = rateOnConnectionDefault;
        
        private IODevice.Parameter.DeviceParameter<bool> clockSelectionParameter;
        private IODevice.Parameter.DeviceParameter<NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> rateParameter;

        private Action detachSrcEnabled;
        
        /// <summary>
        /// Initializes a new <see cref="RensaviaOutputPairSync"/> instance.
        /// </summary>
        /// <param name="outputPair">The output pair to be associated with.</param>
        public RensaviaOutputPairSync(RensaviaOutputPair outputPair)
        {
            var srcEnabled = outputPair.SrcEnabledParameter;
            this.ClockSelectionParameter = outputPair.ClockParameter;
            this.RateParameter = outputPair.RateParameter;
            // Only source-enabled is observed. Clock and rate changes are read at the moment of
            // locking rather than tracked.
            srcEnabled.ValueUpdated += this.OnSrcEnabledUpdated;
            this.detachSrcEnabled = () => srcEnabled.ValueUpdated -= this.OnSrcEnabledUpdated;
        }

        /// <summary>
        /// Gets or sets a reference to the RENSAVIA output pair's clock selection parameter.
        /// </summary>
        private IODevice.Parameter.DeviceParameter<bool> ClockSelectionParameter
        {
            get => this.clockSelectionParameter;
            set => this.clockSelectionParameter = value;
        }

        /// <summary>
        /// Gets or sets a reference to the RENSAVIA output pair's sample rate parameter.
        /// </summary>
        private IODevice.Parameter.DeviceParameter<NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> RateParameter
        {
            get => this.rateParameter;
            set => this.rateParameter = value;
        }

        /// <summary>
        /// Handles <see cref="RensaviaOutputPair.SrcEnabledParameter"/>.ValueUpdated.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments</param>
        private void OnSrcEnabledUpdated(object sender, SolraLor.ParameterValueEventArgs<bool> e) =>
            this.ApplyLock(e.Value);

        /// <summary>
        /// Restores or locks <see cref="RensaviaOutputPair.Settings"/>.<see cref="NetworkTypes.IODevice.RensaviaOutputPairSettings.Clock">Clock</see> 
        /// and <see cref="RensaviaOutputPair.Settings"/>.<see cref="NetworkTypes.IODevice.RensaviaOutputPairSettings.RateSelection">RateSelection</see> 
        /// depending on whether <see cref="RensaviaOutputPair.Settings"/>.<see cref="NetworkTypes.IODevice.RensaviaOutputPairSettings.SrcEnabled">SrcEnabled</see> 
        /// is true.
        /// </summary>
        /// <param name="setLock">True to enable clock and rate and restore their saved values; false to save them, apply the defaults and disable them.</param>
        private void ApplyLock(bool setLock)
        {
            var clock = this.ClockSelectionParameter;
            var rate = this.RateParameter;

            // The references are null after Dispose(true), so late events do nothing.
            if (clock == null || rate == null)
            {
                return;
            }

            if (setLock)
            {
                // Each parameter is enabled before its saved value is requested.
                clock.IsEnabled = true;
                clock.RequestSet(this.clockOnConnection.ToBool());
                rate.IsEnabled = true;
                rate.RequestSet(this.rateOnConnection);
            }

            else
            {
                // The current values are saved before the defaults overwrite them, so they can be
                // restored later.
                this.clockOnConnection = clock.FormattedValue.ToClockSelect();
                clock.RequestSet(clockOnConnectionDefault.ToBool());
                // Disabling comes after the default is requested, which leaves the parameter
                // locked at the default.
                clock.IsEnabled = false;
                this.rateOnConnection = rate.FormattedValue;
                rate.RequestSet(rateOnConnectionDefault);
                rate.IsEnabled = false;
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~RensaviaOutputPairSync() => this.Dispose(false);

        /// <summary>
        /// <see cref="IDisposable.Dispose"/>.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases managed resources.
        /// </summary>
        /// <param name="disposing">True if the instance is being disposed; false if it is being garbage collected.</param>
        private void Dispose(bool disposing)
        {
            // Through the finalizer nothing is cleared, because the parameter objects may already
            // have been collected.
            if (!disposing)
            {
                return;
            }

            // The handler on the source-enabled parameter is detached, and ApplyLock returns
            // early once these are null.
            this.detachSrcEnabled?.Invoke();
            this.detachSrcEnabled = null;
            this.ClockSelectionParameter = null;
            this.RateParameter = null;
        }
    }
}
