using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.RehearsalStudio;
using PRIRORA.NetworkTypes;
using System;

namespace DanteBulkIO
{
    internal sealed class PackageResolver : ISyncProvider, INetworkSync
    {
        /// <summary>
        /// The same string serves as both SystemName and UserFriendlyName, so changing it changes
        /// what users see as well as the internal key.
        /// </summary>
        private const string _DANTE_Deployment = "Live Dante Expansion";
        private readonly IRehearsalStudio _StudioDevice;

        /// <summary>
        /// Initialise a new instance of the <see cref="PackageResolver"/> class.
        /// </summary>
        /// <param name="StudioDevice">The rehearsal studio to use for the sync.</param>
        public PackageResolver(IRehearsalStudio StudioDevice)
        {
            _StudioDevice = StudioDevice;
            // The subscription is never removed, so the studio keeps this instance reachable for
            // as long as the studio itself lives.
            _StudioDevice.StartedSession += OnStudioSessionStarted;
        }

        /// <summary>
        /// Gets the <see cref="SampleRate"/> for the rehearsal studio.
        /// </summary>
        public SampleRate SampleRate
        {
            get
            {
                return _StudioDevice.SampleRate;
            }
        }

        /// <summary>
        /// Event fired when the sample rate on a session has changed.
        /// </summary>
        public event EventHandler<EnumValueEventArgs<SampleRate>> SampleRateChanged;

        /// <summary>
        /// Internal event method to launch the <see cref="SampleRateChanged"/> event.
        /// </summary>
        /// <param name="e">Event information, including the requested sample rate.</param>
        private void OnSampleRateChanged(EnumValueEventArgs<SampleRate> e)
        {
            // Copying the delegate to a local first means a handler unsubscribing on another
            // thread between the null check and the call cannot cause a null reference.
            EventHandler<EnumValueEventArgs<SampleRate>> sampleRateChanged = SampleRateChanged;
            sampleRateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Event handler for when a session has been started on the rehearsal studio.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event information.</param>
        private void OnStudioSessionStarted(object sender, SessionStartEventArgs e)
        {
            // The rate announced is the one requested by the new session, not one read back from
            // the studio, so SampleRate may not yet match it when handlers run.
            OnSampleRateChanged(new EnumValueEventArgs<SampleRate>(e.RequestedSampleRate));
        }

        #region INetworkSync Interface implementation

        /// <summary>
        /// Gets an internal name that this interface is associated with.
        /// </summary>
        public string SystemName
        {
            get
            {
                return _DANTE_Deployment;
            }
        }

        /// <summary>
        /// Gets a user-friendly name that this interface is associated with.
        /// </summary>
        public string UserFriendlyName
        {
            get
            {
                return _DANTE_Deployment;
            }
        }

        #endregion INetworkSync Interface implementation
    }
}
