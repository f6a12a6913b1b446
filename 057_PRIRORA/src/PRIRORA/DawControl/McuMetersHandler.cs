/*
 * Turns MCU channel-pressure meter messages into per-channel signal, peak-hold and overload
 * updates, which it forwards through the protocol handler, and decays those values over time.
 * McuChannelPressureChange decodes each pressure value into one of eight meter slots, updates the
 * signal and peak hold, and starts a periodic timer. UpdateStub runs on that timer, stepping stale
 * signals down and clearing expired peak holds, and parks the timer once no meter is active. Both
 * paths and Dispose share meterData and the disposed flag under updateSyncObject.
 */
namespace PRIRORA.DawControl
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using UtilsLib;
    using NetworkTypes;
    using MidiUtilsLib;
    using Severity;

    public class McuMetersHandler : IDisposable
    {
        #region Constructor

        /// <summary>
        /// Fills every meterData slot up front, so later code can index any of the eight channels
        /// without null checks.
        /// </summary>
        public McuMetersHandler(McuProtocolHandler handler, bool displayPeakHolds = true)
        {
            this.displayPeakHolds = displayPeakHolds;
            this.handler = handler;
            // In we9 mode an overload code also drives the signal to full scale (12).
            we9Protocol = this.handler.DawType == DawType.None;
            // A due time and period of int.MaxValue keep the timer parked until a changed meter
            // value calls Change.
            UpdateTimer = new Timer(UpdateStub, null, int.MaxValue, int.MaxValue);

            for (int i = 0; i < this.meterData.Length; i++)
                this.meterData[i] = new MeterInfo();
        }
        #endregion

        #region Private Fields

        private static readonly SeverityTraceSource log = new SeverityTraceSource("McuMetersHandler", SourceLevels.Error);

        private const int MeterTimeToLiveMilliseconds = 300;        // should average 20 fps -> 50 ms, 4x worst case should still be fine

        private const int PeakholdDecayTimeMilliseconds = 1500;     // 1.5 sec

        private readonly Timer UpdateTimer;
        private readonly bool we9Protocol = false;                   // true if using the original we9 protocol
        private readonly McuProtocolHandler handler;
        private readonly bool displayPeakHolds;
        private bool disposed;
        private readonly object updateSyncObject = new object();

        /// <summary>
        /// Eight slots, one for each channel index that the 3-bit field decoded in
        /// McuChannelPressureChange can produce.
        /// </summary>
        private readonly MeterInfo[] meterData = new MeterInfo[8];

        #endregion

        #region McuProtocolHandler context managed functionality

        public bool DisplayPeakHolds { get { return displayPeakHolds; } }

        public void McuChannelPressureChange(int pressureValue)
        {
            lock (updateSyncObject)
            {
                ulong ticks = EnvironmentEx.TickCount64;

                // Bits 4-6 select the channel and the low nibble carries the data; for example,
                // 0x35 gives channel 3 and data 5. The 0x70 mask keeps the channel within 0-7.
                int channelId = (pressureValue & 0x70) >> 4;
                int channelData = pressureValue & 0x0f;  // data is either meter (0-12) or overload (14/15)

                log.Information($"McuChannelPressureChange called with ch={channelId:x} {channelData:x}");

                bool? setOverload = null;
                int? setValue = null;

                // A data value of 13 matches no branch, so it only refreshes the signal timestamp.
                if (channelData == 14)
                {
                    setOverload = true;
                    if (we9Protocol)
                        setValue = 12;
                }
                else if (channelData == 15)
                {
                    setOverload = false;
                }
                else if (channelData <= 12)
                {
                    setValue = channelData;
                }

                // MeterInfo decay time is updated for every change
                meterData[channelId].LastSignalUpdateTicks = ticks;

                // An unchanged value sends nothing and leaves the timer schedule alone, but the
                // timestamp refreshed above still postpones decay.
                if (setValue.HasValue && setValue.Value != this.meterData[channelId].CurrentSignalValue)
                {
                    // The peak hold only rises here; the decay worker is the only place that
                    // lowers it, resetting it to 0.
                    if (this.DisplayPeakHolds && setValue.Value > this.meterData[channelId].CurrentPeakHoldValue)
                    {
                        this.meterData[channelId].CurrentPeakHoldValue = setValue.Value;
                        this.meterData[channelId].LastPeakHoldUpdateTicks = ticks;
                        handler.InvokeActionHandler(DawControlMessage.MeterPeakHoldLeft, channelId, new IntDawControlValue(this.meterData[channelId].CurrentPeakHoldValue));
                    }

                    log.Information($"Setting signal on meter {channelId} to new value {setValue.Value}.");
                    this.meterData[channelId].CurrentSignalValue = setValue.Value;
                    handler.InvokeActionHandler(DawControlMessage.MetersLeft, channelId, new IntDawControlValue(this.meterData[channelId].CurrentSignalValue));

                    // Fires the decay worker immediately and then every 300 ms, restarting the
                    // schedule on each new value.
                    UpdateTimer.Change(0, MeterTimeToLiveMilliseconds);
                }

                // Overload state is forwarded even when the signal value did not change.
                if (setOverload.HasValue)
                    handler.InvokeActionHandler(DawControlMessage.MeterOverloadLeft, channelId, new BoolDawControlValue(setOverload.Value));
            }
        }

        #endregion

        #region Meterdecay worker

        private void UpdateStub(object _)
        {
            try
            {
                MidiHandler mh = handler.MidiHandler;
                // This check runs before taking the lock, so callbacks that arrive after disposal
                // or during shutdown return cheaply.
                if (Disposed || LifetimeManagement.ApplicationHasBegunShuttingDown || mh == null)
                    return;

                ThreadManager.AddAndSetDebugName("MCU UpdateMeterDecay Port " + mh.MidiPort.Index.ToString());

                lock (this.updateSyncObject)
                {
                    // Re-checked under the lock because Dispose sets the flag under the same lock;
                    // a callback that passed the first check while Dispose ran stops here.
                    if (Disposed)
                        return;

                    ulong ts = EnvironmentEx.TickCount64;
                    bool wantMore = false;

                    for (int i = 0; i < meterData.Length; ++i)
                    {
                        bool active = meterData[i].IsActive;
                        if (active)
                        {
                            const ulong RetainMaxValuesDurationInMs = PeakholdDecayTimeMilliseconds;

                            // Check signal value decay timeout
                            if (meterData[i].CurrentSignalValue > 0 && ts - meterData[i].LastSignalUpdateTicks > MeterTimeToLiveMilliseconds)
                            {
                                // Drops at most one level per callback, and only after more than
                                // 300 ms without an update, so a meter at 12 falls gradually over
                                // many ticks.
                                --this.meterData[i].CurrentSignalValue;
                                this.handler.InvokeActionHandler(DawControlMessage.MetersLeft, i, new IntDawControlValue(this.meterData[i].CurrentSignalValue));
                            }

                            // Check peak hold decay timeout
                            if (this.DisplayPeakHolds && ts - meterData[i].LastPeakHoldUpdateTicks > RetainMaxValuesDurationInMs)
                            {
                                // The peak hold drops straight to 0 rather than stepping down.
                                this.meterData[i].CurrentPeakHoldValue = 0;
                                this.handler.InvokeActionHandler(DawControlMessage.MeterPeakHoldLeft, i, new IntDawControlValue(this.meterData[i].CurrentPeakHoldValue));
                            }
                        }

                        // Activity is read before this pass decays the values, so a meter that
                        // reaches 0 now keeps the timer running for one more tick.
                        wantMore |= active;
                    }

                    if (!wantMore)
                        this.UpdateTimer.Change(int.MaxValue, int.MaxValue);
                }
            }
            catch (Exception ex)
            {
                log.Error($"Unhandled exception in UpdateMeterDecay callback: {ex}");
                // Rethrows only when the process is configured to terminate on unhandled
                // exceptions; otherwise the error is logged and the timer keeps running.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                // Runs on every exit, including the early return that happens before the debug
                // name was set.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Per-channel meter state; the tick fields are compared against the millisecond constants
        /// above.
        /// </summary>
        private class MeterInfo
        {
            public int CurrentPeakHoldValue { get; set; } = 0;
            public int CurrentSignalValue { get; set; } = 0;

            public ulong LastSignalUpdateTicks { get; set; } = 0;

            public ulong LastPeakHoldUpdateTicks { get; set; } = 0;

            /// <summary>
            /// A meter stays active while either its signal or its peak hold is above zero, which
            /// keeps the decay timer running.
            /// </summary>
            public bool IsActive { get { return CurrentSignalValue > 0 || CurrentPeakHoldValue > 0; } }

            public override string ToString()
            {
                return $"sig={this.CurrentSignalValue} peak={this.CurrentPeakHoldValue} sigticks={this.LastSignalUpdateTicks} phticks={this.LastPeakHoldUpdateTicks}";
            }
        }

        #endregion

        #region IDisposable implementation

        public bool Disposed
        {
            get { return disposed; }
            set { disposed = value; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Taking the lock keeps disposal from interleaving with a decay pass that is
                // running.
                lock (this.updateSyncObject)
                {
                    Disposed = true;
                    UpdateTimer.Dispose();
                }
            }
        }
        #endregion
    }
}
