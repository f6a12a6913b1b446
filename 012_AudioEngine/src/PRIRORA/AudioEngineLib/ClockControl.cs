/*
 * Keeps the requested clock settings and sample rate for the main and fallback levels, sends them
 * to the DSP, and reports the clock state that the DSP pushes back. SetClockSelect maps a
 * SyncSource to a DSP source number, and UpdateClockSelect merges fields into that level's
 * ClockSettings and sends them through SendClockSelect. The sample rate follows an
 * ISystemSampleRateProvider and is sent whenever it is set. Command-54 pushes update a per-rank
 * ActualClockData store; only changed values raise SampleRateChanged or notify that rank's
 * listeners. m_lock guards requested values, and m_controllerLock guards listeners and
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using AudioEngine;
using PRIRORA.AudioEngineLib.Misc;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Manages the DSP's clock settings, both transmitting the client values
    /// to the DSP, and notifying the client of any changes the DSP requests
    /// the client to make.
    /// </summary>
    public class ClockControl
    {
        /// <summary>
        /// Handlers receive the actual rate that the DSP reported for a rank, not the requested
        /// one.
        /// </summary>
        public delegate void SampleRateHandler(SampleRateData sampleRateData);

        public class SampleRateData
        {
            public SampleRateData(Double sampleRate)
            {
                ActualSampleRate = sampleRate;
            }

            public Double ActualSampleRate { get; private set; }
        }

        /// <summary>
        /// Implemented by objects that want the DSP-reported clock selection for one redundancy
        /// rank; they are registered with AddClockSelectListener.
        /// </summary>
        public interface IClockSelectListener
        {
            void PushedClockSelectHandler(ClockSelectData pushedClockSelectData);
        }

        /// <summary>
        /// The value -1 marks a sample rate that was never set; ResendMessages skips the sample
        /// rate while it still holds this value.
        /// </summary>
        private const           Double  kDefaultSampleRate   = -1;
        public const            uint    NoSubInput =  0xFFFFFFFF;  // The hardware specified value that is supposed to be interpreted as "no subinput". 
        public const            int     NoMadiOverBlacklightInput = 0x7FFFFFFF;    // Reported to listeners when the MADI over Blacklight subinput is out of range

        /// <summary>
        /// The commands numbered 50, 52 and 92 are sent to the DSP; command 54 is pushed from it.
        /// </summary>
        private const           int     kSetSampleRateCommand                  = 50;
        private const           int     kSetClockConfigurationPrimaryCommand   = 52;
        private const           int     kPushCurrentClockConfigurationCommand  = 54;
        private const           int     kSetClockConfigurationSecondaryCommand = 92;
        private const           int     kMessageSize                           = 128;

        /// <summary>
        /// DSP source numbers, compared against both ClockSettings.ClockSource and the pushed
        /// actual source.
        /// </summary>
        private const           int     kDspSourceLtc                = 3;
        private const           int     kDspSourceMadiOverBlacklight = 4;
        private const           int     kDspSourceMadi               = 5;
        private const           int     kDspSourceBlacklight         = 6;
        private const           int     kDspSourceOcp                = 7;
        private const           int     kDspSourceVideoFormat        = 10;
        /// <summary>
        /// Inputs substituted when a broadcast-family system maps LTC or MADI over Blacklight onto
        /// the video format source.
        /// </summary>
        private const           int     kVideoFormat625i             = 3;
        private const           int     kVideoFormat525i             = 4;

        /// <summary>
        /// Requested settings per level: UpdateClockSelect writes them, SendClockSelect reads them,
        /// and SendClockSelect may also rewrite ClockSource.
        /// </summary>
        private readonly ClockSettings      clockDataPrimary;
        private readonly ClockSettings      clockDataSecondary;
        private readonly DspConnections connections;
        /// <summary>
        /// Last clock state pushed by the DSP for the Main and Backup ranks, selected through
        /// GetClockStore.
        /// </summary>
        private readonly ActualClockData primaryClockStore;
        private readonly ActualClockData secondaryClockStore;
        /// <summary>
        /// For each clock level, records whether the last SyncSource given to SetClockSelect was
        /// MadiOnBlacklight; SendClockSelect uses this to decide whether a Blacklight source
        /// carries a sub-input.
        /// </summary>
        private readonly Dictionary<ClockLevel, Boolean>     lockManager;
        /// <summary>
        /// Backing delegate for SampleRateChanged; the event accessors update it without taking a
        /// lock.
        /// </summary>
        private SampleRateHandler sampleRateChangedHandler;
        private Double            sampleRate = kDefaultSampleRate;
        /// <summary>
        /// Guards sampleRate and the requested ClockSettings; it is protected, so derived classes
        /// can take the same lock.
        /// </summary>
        protected object m_lock = new object();

        private readonly Object m_controllerLock = new Object();
        /// <summary>
        /// Holds one listener list per redundancy rank, created for Main and Backup only; indexing
        /// with any other rank would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<RedundancyRank, List<IClockSelectListener>> clockSelectListeners = new Dictionary<RedundancyRank, List<IClockSelectListener>>
        {
            {RedundancyRank.Main, new List<IClockSelectListener>()},
            {RedundancyRank.Backup, new List<IClockSelectListener>()}
        };

        #region Constructors and Destructors
        /// <param name="connections">The connection to send clock control messages over.</param>
        /// <param name="currentSampleRateProvider">Supplies the current system sample rate and its changes.</param>
        internal ClockControl(DspConnections connections, ISystemSampleRateProvider currentSampleRateProvider)
        {
            this.connections = connections;

            this.connections.ShowBitmap(kPushCurrentClockConfigurationCommand,
                HandlerPushCurrentClockConfiguration);

            // Subscribes first, then sets SampleRate from the provider's current value; the setter
            // sends that rate at once over connections.
            currentSampleRateProvider.CurrentSampleRateChanged += OnCurrentSampleRateChanged;
            SampleRate = SampleRateHelper.Rate(currentSampleRateProvider.CurrentSampleRate);

            // initialise the cached values here
            clockDataPrimary = new ClockSettings();
            clockDataSecondary = new ClockSettings();
            primaryClockStore = new ActualClockData(RedundancyRank.Main);
            secondaryClockStore = new ActualClockData(RedundancyRank.Backup);
            lockManager = new Dictionary<ClockLevel, bool>();
            // Every ClockLevel starts as not locked to MADI over Blacklight, so SendClockSelect
            // can index lockManager for any level without a missing key.
            var values = Enum.GetValues(typeof(ClockLevel));

            foreach (var val in values)
            {
                lockManager[(ClockLevel)val] = false;
            }
        }
        #endregion

        private static readonly PRIRORA.Severity.SeverityTraceSource kSeverityTraceSource = new PRIRORA.Severity.SeverityTraceSource("ClockControl");

        /// <summary>
        /// Reads and writes take m_lock; each set sends the rate immediately, even when it equals
        /// the old value.
        /// </summary>
        public double SampleRate
        {
            get
            {
                lock (m_lock)
                {
                    return sampleRate;
                }
            }

            set
            {
                lock (m_lock)
                {
                    sampleRate = value;
                    // SendSampleRate reads SampleRate, which takes m_lock again; Monitor locks are
                    // reentrant, so the same thread does not block.
                    SendSampleRate(connections);
                }
            }
        }

        private void OnCurrentSampleRateChanged(Object sender, EventArgs e)
        {
            // Only senders that are an ISystemSampleRateProvider are used; any other sender is
            // ignored.
            var sampleRateProvider = sender as ISystemSampleRateProvider;
            if (sampleRateProvider != null)
            {
                SampleRate = SampleRateHelper.Rate(sampleRateProvider.CurrentSampleRate);
            }
        }

        public void Reclock()
        {
            // Resends only the stored main-level settings; the fallback level is not sent again.
            SendClockSelect(ClockLevel.Main, connections);
        }

        public void SendClockSelect(ClockLevel clockLevel, ISendsToConnections connectionsToSend)
        {
            // Selects command 52 with the primary settings for Main, or command 92 with the
            // secondary settings for Fallback; any other level throws.
            TxMessage message;
            ClockSettings clockData;

            switch (clockLevel)
            {
                case ClockLevel.Main:
                    message = TxMessage.Allocate(kSetClockConfigurationPrimaryCommand, kMessageSize);
                    clockData = clockDataPrimary;
                    break;
                case ClockLevel.Fallback:
                    message = TxMessage.Allocate(kSetClockConfigurationSecondaryCommand, kMessageSize);
                    clockData = clockDataSecondary;
                    break;
                default:
                    throw new InvalidOperationException(String.Format("Invalid ClockLevel: {0}", clockLevel));
            }

            // Sources without an input field send input 0 and sub-input NoSubInput.
            int clockInput = 0;
            uint clockSubInput = NoSubInput;

            switch (clockData.ClockSource)
            {
                case kDspSourceOcp:
                    clockInput = clockData.ClockOcpInput;
                    break;

                case kDspSourceMadi:
                    clockInput = clockData.ClockMadiInput;
                    break;

                case kDspSourceBlacklight:
                    clockInput = clockData.ClockBlacklightInput;

                    // The stored sub-input is sent only when the level was set to
                    // MadiOnBlacklight; otherwise casting -1 to uint in the default unchecked
                    // context gives 0xFFFFFFFF, the same value as NoSubInput.
                    clockSubInput = (uint)(lockManager[clockLevel] ? clockData.MadiOnBlacklightInput : -1);
                    break;

                case kDspSourceVideoFormat:
                    clockInput = clockData.ClockVideoFormat;
                    break;

                // On broadcast-family systems this source is sent as the video format source with
                // input kVideoFormat525i, and the stored ClockSource is rewritten, so later sends
                // and resends use the video format source too; on other systems it goes out with
                // input 0.
                case kDspSourceMadiOverBlacklight:
                    if (Options.Options.IsBroadcastFamily)
                    {
                        clockData.ClockSource = kDspSourceVideoFormat;
                        clockInput = kVideoFormat525i;
                    }
                    break;

                // LTC gets the same rewrite on broadcast-family systems, with kVideoFormat625i as
                // the input.
                case kDspSourceLtc:
                    if (Options.Options.IsBroadcastFamily)
                    {
                        clockData.ClockSource = kDspSourceVideoFormat;
                        clockInput = kVideoFormat625i;
                    }
                    break;
            }

            // Field order in the message is source, then input, then sub-input.
            message.AddInt(clockData.ClockSource);
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "tx Requested {0} Clock Source: {1}", clockLevel, clockData.ClockSource);
            message.AddInt(clockInput);
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "tx Requested {0} Clock Input: {1}", clockLevel, clockInput);
            message.AddUInt(clockSubInput);
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "tx Requested {0} Clock Subinput: {1}", clockLevel, clockSubInput);

            connectionsToSend.SendMessage(message, false);
        }

        /// <summary>
        /// Only non-null arguments overwrite the stored fields, so a caller can change just the
        /// MADI input while the level keeps its source; the level is resent every time, even when
        /// nothing changed, and everything runs under m_lock.
        /// </summary>
        internal void UpdateClockSelect(ClockLevel clockLevel,
            Int32? zeroBasedClockSource = null,
            Int32? zeroBasedMadiInput = null,
            Int32? zeroBasedBlacklightInput = null,
            Int32? zeroBasedOcpInput = null,
            Int32? zeroBasedMadiOnBlacklightInput = null,
            Int32? zeroBasedVideoFormat = null)
        {
            lock (m_lock)
            {
                ClockSettings clockData;
                switch (clockLevel)
                {
                    case ClockLevel.Main:
                        clockData = clockDataPrimary;
                        break;
                    case ClockLevel.Fallback:
                        clockData = clockDataSecondary;
                        break;
                    default:
                        throw new InvalidOperationException(String.Format("Invalid ClockLevel: {0}", clockLevel));
                }

                if (zeroBasedClockSource != null)
                {
                    clockData.ClockSource = zeroBasedClockSource.Value;
                }
                if (zeroBasedMadiInput != null)
                {
                    clockData.ClockMadiInput = zeroBasedMadiInput.Value;
                }
                if (zeroBasedBlacklightInput != null)
                {
                    clockData.ClockBlacklightInput = zeroBasedBlacklightInput.Value;
                }
                if (zeroBasedOcpInput != null)
                {
                    clockData.ClockOcpInput = zeroBasedOcpInput.Value;
                }
                if (zeroBasedMadiOnBlacklightInput != null)
                {
                    clockData.MadiOnBlacklightInput = zeroBasedMadiOnBlacklightInput.Value;
                }
                if (zeroBasedVideoFormat != null)
                {
                    clockData.ClockVideoFormat = zeroBasedVideoFormat.Value;
                }

                SendClockSelect(clockLevel, this.connections);
            }
        }

        /// <summary>
        /// MadiOnBlacklight is recorded in lockManager and then sent as Blacklight, so only the
        /// sub-input tells the two apart. A null syncSource leaves both lockManager and the stored
        /// source unchanged. If ToolbarQueue.InsertEmulator finds no DSP value, the error is
        /// traced, the source stays unchanged and the other fields still apply.
        /// </summary>
        public void SetClockSelect(ClockLevel clockLevel,
            SyncSource? syncSource = null,
            Int32? zeroBasedMadiInput = null,
            Int32? zeroBasedBlacklightInput = null,
            Int32? zeroBasedOcpInput = null,
            Int32? zeroBasedMadiOnBlacklightInput = null,
            Int32? zeroBasedVideoFormat = null)
        {
            Int32? clockSource = null;

            if (syncSource.HasValue)
            {
                // Recorded before the Blacklight substitution below, so the comparison still sees
                // MadiOnBlacklight.
                lockManager[clockLevel] = syncSource == SyncSource.MadiOnBlacklight;
            }

            if (syncSource.HasValue)
            {
                SyncSource source = syncSource.Value;

                if (source.Equals(SyncSource.MadiOnBlacklight))
                {
                    syncSource = SyncSource.Blacklight;
                }

                Int32 dspValue;
                if (ToolbarQueue.InsertEmulator(syncSource.Value, out dspValue))
                {
                    clockSource = dspValue;
                }
                else
                {
                    kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find DSP value to send for sync source {0}",syncSource.Value);
                }

            }

            UpdateClockSelect(clockLevel, clockSource, zeroBasedMadiInput, zeroBasedBlacklightInput,
                zeroBasedOcpInput, zeroBasedMadiOnBlacklightInput, zeroBasedVideoFormat);
        }

        /// <summary>
        /// Sends the current SampleRate as a double in a command-50 message.
        /// </summary>
        public void SendSampleRate(ISendsToConnections connectionsToSend)
        {
            TxMessage message = TxMessage.Allocate(kSetSampleRateCommand, kMessageSize);

            message.AddDouble(SampleRate);

            connectionsToSend.SendMessage(message, false);
        }

        /// <summary>
        /// To be used when connection state changes to IsActive.
        /// We don't want to send all our base data in this case.
        /// </summary>
        public void ResendMessages(ISendsToConnections connectionsForResend)
        {
            // Example: a MADI source stored without any MADI input is skipped, while a MADI source
            // with an input, or a source outside the four checked ones, is resent.
            lock (m_lock)
            {
                // We only send our fields if they have been populated.
                if (clockDataPrimary.HasClockSource)
                {
                    // do not resend settings for sources not available on this hardware
                    if ((clockDataPrimary.ClockSource != kDspSourceMadi || clockDataPrimary.HasClockMadiInput) &&
                        (clockDataPrimary.ClockSource != kDspSourceBlacklight || clockDataPrimary.HasClockBlacklightInput) &&
                        (clockDataPrimary.ClockSource != kDspSourceOcp || clockDataPrimary.HasClockOcpInput) &&
                        (clockDataPrimary.ClockSource != kDspSourceVideoFormat || clockDataPrimary.HasClockVideoFormat))
                        SendClockSelect(ClockLevel.Main, connectionsForResend);
                }
                if (clockDataSecondary.HasClockSource)
                {
                    // do not resend settings for sources not available on this hardware
                    if ((clockDataSecondary.ClockSource != kDspSourceMadi || clockDataSecondary.HasClockMadiInput) &&
                        (clockDataSecondary.ClockSource != kDspSourceBlacklight || clockDataSecondary.HasClockBlacklightInput) &&
                        (clockDataSecondary.ClockSource != kDspSourceOcp || clockDataSecondary.HasClockOcpInput) &&
                        (clockDataSecondary.ClockSource != kDspSourceVideoFormat || clockDataSecondary.HasClockVideoFormat))
                        SendClockSelect(ClockLevel.Fallback, connectionsForResend);
                }
                if (SampleRate != kDefaultSampleRate)
                {
                    SendSampleRate(connectionsForResend);
                }
            }
        }

        /// <summary>
        /// After adding the listener, every listener of that rank is notified. A new listener thus
        /// receives the current state if the DSP has already reported it, and existing listeners
        /// are called again.
        /// </summary>
        public void AddClockSelectListener(IClockSelectListener listener, RedundancyRank rank)
        {
            PriroraAssert.Assert(listener != null);
            lock (m_controllerLock)
            {
                clockSelectListeners[rank].Add(listener);
                NotifyClockSelectListeners(rank);
            }
        }

        /// <summary>
        /// Raises SampleRateChanged with the rank's stored actual rate, and does nothing until a
        /// rate has been received; it is called for either rank, and handlers are not told which
        /// rank it was.
        /// </summary>
        private void SendSampleRateNotification(RedundancyRank rank)
        {
            lock (m_controllerLock)
            {
                var block = GetClockStore(rank);
                var newActualSampleRateNullable = block.ActualSampleRate;

                if (newActualSampleRateNullable != null)
                {
                    RaiseSampleRateChanged(new SampleRateData(newActualSampleRateNullable.Value));
                }
            }
        }

        public event SampleRateHandler SampleRateChanged
        {
            add
            {
                //This is thread / CPU-core safe, because it uses 'Interlocked' to atomically compare the old and new.
                //It ensures it manages the handler in a safe manner with regards to the processor's threading model.
                var initialValue = sampleRateChangedHandler;
                SampleRateHandler beforeChangeHandler;

                // Combines the handler with the value read, publishes the result only if the field
                // still holds that value, and otherwise retries with whatever CompareExchange
                // returned.
                do
                {
                    beforeChangeHandler = initialValue;
                    var afterChangeHandler = (SampleRateHandler)Delegate.Combine(beforeChangeHandler, value);

                    initialValue = Interlocked.CompareExchange<SampleRateHandler>(ref sampleRateChangedHandler, afterChangeHandler, beforeChangeHandler);
                }
                while (initialValue != beforeChangeHandler);
            }

            remove
            {
                //This is thread / CPU-core safe, because it uses 'Interlocked' to atomically compare the old and new.
                //It ensures it manages the handler in a safe manner with regards to the processor's threading model.
                var initialValue = sampleRateChangedHandler;
                SampleRateHandler beforeChangeHandler;

                do
                {
                    beforeChangeHandler = initialValue;
                    var afterChangeHandler = (SampleRateHandler)Delegate.Remove(beforeChangeHandler, value);

                    initialValue = Interlocked.CompareExchange(ref sampleRateChangedHandler, afterChangeHandler, beforeChangeHandler);
                }
                while (initialValue != beforeChangeHandler);
            }
        }

        private void RaiseSampleRateChanged(SampleRateData sampleRateData)
        {
            // Copying the field first means a concurrent remove cannot make it null between the
            // check and the call.
            SampleRateHandler handler = sampleRateChangedHandler;
            if (handler != null)
            {
                handler(sampleRateData);
            }
        }

        /// <summary>
        /// Listeners are called only when the rank has at least one and both source and input have
        /// been reported. The input goes into the field that matches the source and 0 into the
        /// others; e.g. source kDspSourceOcp with input 2 gives ocpInput 2 and madiInput,
        /// blacklightInput and videoInput 0.
        /// </summary>
        private void NotifyClockSelectListeners(RedundancyRank rank)
        {
            lock (m_controllerLock)
            {
                var block = GetClockStore(rank);
                var maybeClockSource = block.ActualClockSource;
                var maybeClockInput = block.ActualClockInput;
                var maybeClockSubInput = block.ActualClockSubInput;

                if (clockSelectListeners[rank].Any() && maybeClockSource != null && maybeClockInput != null)
                {
                    Int32 madiInput = maybeClockSource == kDspSourceMadi ? maybeClockInput.Value : 0;
                    Int32 ocpInput = maybeClockSource == kDspSourceOcp ? maybeClockInput.Value : 0;
                    Int32 blacklightInput = maybeClockSource == kDspSourceBlacklight ? maybeClockInput.Value : 0;
                    Int32 videoInput = maybeClockSource == kDspSourceVideoFormat ? maybeClockInput.Value : 0;
                    Int32 madiOnBlacklightInput = 0;

                    if (maybeClockSubInput.HasValue)
                    {
                        // Any sub-input above Int32.MaxValue, including NoSubInput, is reported as
                        // NoMadiOverBlacklightInput.
                        madiOnBlacklightInput = maybeClockSubInput.Value <= Int32.MaxValue
                            ? (Int32)maybeClockSubInput.Value
                            : NoMadiOverBlacklightInput;
                    }

                    // Blacklight with a sub-input is MADI over Blacklight, as SendClockSelect sends it.
                    SyncSource blacklightSource = maybeClockSource == kDspSourceBlacklight && maybeClockSubInput.HasValue && maybeClockSubInput != NoSubInput
                        ? SyncSource.MadiOnBlacklight
                        : SyncSource.Blacklight;

                    // Listeners run while m_controllerLock is held, and each one receives its own
                    // ClockSelectData.
                    foreach (IClockSelectListener listener in clockSelectListeners[rank])
                    {
                        listener.PushedClockSelectHandler(new ClockSelectData(maybeClockSource.Value,
                            madiInput, ocpInput, blacklightInput, madiOnBlacklightInput, videoInput, blacklightSource));
                    }
                }
            }
        }

        /// <summary>
        /// Reads fields in a fixed order: actual sample rate; requested source, input and
        /// sub-input; then actual source, input and sub-input. The requested values are only
        /// traced. The store is chosen by CloseBookmark.DspRedundancyRank, and each part notifies
        /// only when it changed.
        /// </summary>
        private void HandlerPushCurrentClockConfiguration(ConnectionConverter msg)
        {
            var actualSampleRate = msg.DisableIcon();
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "rx Actual Sample Rate: {0}", actualSampleRate);

            var validRequestedClockSource = msg.BatchBuildGroup();
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "rx Required Clock Source: {0}", validRequestedClockSource);
            var validRequestedClockInput = msg.BatchBuildGroup();
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "rx Required Clock Input: {0}", validRequestedClockInput);
            var validRequestedClockSubInput = msg.SaveStub();
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "rx Required Clock Subinput: {0}", validRequestedClockSubInput);

            var actualClockSource = msg.BatchBuildGroup();
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "rx Actual Clock Source: {0}", actualClockSource);
            var actualClockInput = msg.BatchBuildGroup();
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "rx Actual Clock Input: {0}", actualClockInput);
            var actualClockSubInput = msg.SaveStub();
            kSeverityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "rx Actual Clock Subinput: {0}", actualClockSubInput);

            var block = GetClockStore(msg.CloseBookmark.DspRedundancyRank);

            // The comparison is against the stored nullable value, so a push that arrives while no
            // rate is stored always counts as a change.
            if (actualSampleRate != block.ActualSampleRate)
            {
                block.ActualSampleRate = actualSampleRate;
                SendSampleRateNotification(block.RedundancyRank);
            }

            // The sub-input counts as a change only when the system can lock to MADI over
            // Blacklight. Otherwise NoSubInput is stored, so listeners see Blacklight and
            // NoMadiOverBlacklightInput.
            if (actualClockSource != block.ActualClockSource
                || actualClockInput != block.ActualClockInput
                || (Options.Options.CanLockToMadiOverBlacklight && actualClockSubInput != block.ActualClockSubInput)
            )
            {
                block.ActualClockSource = actualClockSource;
                block.ActualClockInput = actualClockInput;
                block.ActualClockSubInput = Options.Options.CanLockToMadiOverBlacklight ? actualClockSubInput : NoSubInput;
                NotifyClockSelectListeners(block.RedundancyRank);
            }
        }

        private ActualClockData GetClockStore(RedundancyRank rank)
        {
            // Backup maps to the secondary store and every other rank to the primary one.
            if (rank == RedundancyRank.Backup)
            {
                return secondaryClockStore;
            }

            return primaryClockStore;
        }
    }
}
