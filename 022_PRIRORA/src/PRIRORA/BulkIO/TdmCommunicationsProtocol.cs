using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// An abstract base class for net protocols that carry multi-channel TDM audio.
    /// <para>
    /// This type allows the user to hook up source to destination for routing. The source is this protocol
    /// and the destination is the signal or sample rate for which to get the channel count.
    /// \see SRPAudioSourceExtensions.GetChannelCount
    /// </para>
    /// </summary>
    public abstract class TdmCommunicationsProtocol : CommunicationsProtocol, IProvidesTdmChannelCounts
    {
        /// <summary>
        /// Gets the channel count for the specified sample rate and signal.
        /// </summary>
        public abstract int GetChannelCount(int sampleRateHz, Signals signal);

        /// <summary>
        /// Every TDM protocol carries stereo audio and metering, and derived types cannot change
        /// this.
        /// </summary>
        public sealed override Signals SupportedSignals { get { return Signals.Audio | Signals.Metering; } }

        protected TdmCommunicationsProtocol(string name) : base(name) { }
    }
}
