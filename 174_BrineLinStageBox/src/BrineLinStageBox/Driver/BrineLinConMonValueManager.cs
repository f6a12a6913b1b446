/*
 * Tracks one requested device setting, sends it to the device and re-checks it after a short delay
 * so that the device's own reports don't overwrite a pending change. RequestSetState records each
 * request under a lock and usually calls SendIfChanged right away. SendIfChanged compares the
 * request with the newest known value, taken from either the last send or the last receipt. When
 * they differ it sends a channel or device-wide command, stamps the send, and schedules
 * OnResendDelayElapsed 256 ms later to pick up any request recorded in the meantime.
 * UpdateReceivedValue records what the device reports, and ShouldApplyReceivedState rejects those
 * reports while a request is still unsent.
 */
using System;
using System.Threading.Tasks;
using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.DanteBrineLinVendor.Implementation.Constants;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

// disable XML comment warnings
#pragma warning disable 1591

namespace BrineLinStageBox.Driver
{
    internal class BrineLinConMonValueManager : IConMonValueManager
    {
        private readonly BrineLinConMonDevice device;

        private readonly Command command;

        private readonly Byte? channel;

        /// <summary>
        /// Completes 256 ms after each send; while it runs, requests flagged firstUserData are only
        /// recorded, and the continuation sends the latest one.
        /// </summary>
        private Task resendTask;

        /// <summary>
        /// The tick fields hold EnvironmentEx.TickCount64 stamps, and 0 means the event has not
        /// happened yet.
        /// </summary>
        private UInt64 lastSentTicks;

        private Object lastSentValue;

        private UInt64 lastReceivedTicks;

        private Object lastReceivedValue;

        private UInt64 lastRequestTicks;

        private Object lastRequestedValue;

        private readonly Object sync = new Object();

        internal BrineLinConMonValueManager(Command command, BrineLinConMonDevice device, Byte? channel = null)
        {
            this.device = device;
            this.command = command;
            this.channel = channel;
        }

        private static readonly Int32 ResendDelayMilliseconds = 256;

        Int32? IConMonValueManager.LastRequestThreadId => null;

        Int32? IConMonValueManager.ReceivedStateDependencyThreadId => null;

        /// <summary>
        /// A request stops counting as pending once a send is stamped at or after it, or once
        /// SendIfChanged copies lastSentTicks into lastRequestTicks.
        /// </summary>
        private Boolean HasPendingRequest => lastRequestTicks > lastSentTicks;

        private Boolean HasSent => lastSentTicks > 0UL;

        private Boolean HasReceived => lastReceivedTicks > 0UL;

        /// <summary>
        /// Returns whichever of the sent or received value is newer; for example, sent at 1000 and
        /// received at 1200 gives the received value, and equal stamps also favour the received
        /// value.
        /// </summary>
        private Object CurrentKnownValue
        {
            get
            {
                if (HasSent && HasReceived)
                {
                    return lastSentTicks > lastReceivedTicks ? lastSentValue : lastReceivedValue;
                }

                if (HasSent)
                {
                    return lastSentValue;
                }

                if (HasReceived)
                {
                    return lastReceivedValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Singles are capped at Int16.MaxValue and then truncated, so 40000.5 becomes 32767 and
        /// 12.7 becomes 12; a Boolean becomes 1 or 0, and any other type becomes 0.
        /// </summary>
        private Int16 ToInt16(Object value)
        {
            if (value is Single a)
            {
                return (Int16)Math.Min(Int16.MaxValue, a);
            }

            if (value is Boolean b)
            {
                return b ? (Int16)1 : (Int16)0;
            }

            return 0;
        }

        /// <summary>
        /// Singles are capped at 255 and then truncated, so 300 becomes 255 and 42.9 becomes 42; a
        /// Boolean becomes 1 or 0, and any other type becomes 0.
        /// </summary>
        private Byte ToByte(Object value)
        {
            if (value is Single a)
            {
                return (Byte)Math.Min(Byte.MaxValue, a);
            }

            if (value is Boolean b)
            {
                return b ? (Byte)1 : (Byte)0;
            }

            return 0;
        }

        Boolean IConMonValueManager.GetLastReceivedState<T>(out T a)
        {
            // Succeeds only if something has been received and the stored value is of type T;
            // otherwise it yields default(T).
            if (HasReceived && lastReceivedValue is T t)
            {
                a = t;
                return true;
            }

            a = default(T);
            return false;
        }

        private void SendIfChanged()
        {
            var value = lastRequestedValue;
            // A pending request that equals the current known value is not sent, and the else
            // branch below marks it as handled.
            if (HasPendingRequest && !value.Equals(CurrentKnownValue))
            {
                // With a channel, the value goes out as a Byte for that channel; without one, it
                // goes out as a device-wide Int16.
                if (channel.HasValue)
                {
                    device.SendChannelCommand(command, channel.Value, ToByte(lastRequestedValue));
                }
                else
                {
                    device.SendDeviceCommand(command, ToInt16(lastRequestedValue));
                }

                lastSentValue = value;
                lastSentTicks = EnvironmentEx.TickCount64;

                // The continuation re-runs this check, so a request that arrives during the delay
                // is still sent once the delay ends.
                resendTask = Task.Delay(ResendDelayMilliseconds).ContinueWith(OnResendDelayElapsed);
            }
            else if (HasPendingRequest)
            {
                // Clearing the pending state lets ShouldApplyReceivedState accept device reports
                // again.
                lastRequestTicks = lastSentTicks;
            }
        }

        /// <summary>
        /// A receipt newer than the last send makes CurrentKnownValue return this value.
        /// </summary>
        public void UpdateReceivedValue(Object value)
        {
            lastReceivedTicks = EnvironmentEx.TickCount64;
            lastReceivedValue = value;
        }

        /// <summary>
        /// Always returns true; the send is put off only when firstUserData is set and a resend
        /// delay is still running.
        /// </summary>
        Boolean IConMonValueManager.RequestSetState(Object value, Boolean currentKeywords, Boolean firstUserData)
        {
            lock (sync)
            {
                lastRequestTicks = EnvironmentEx.TickCount64;
                lastRequestedValue = value;

                if (!firstUserData || resendTask == null || resendTask.IsCompleted)
                {
                    SendIfChanged();
                }
            }

            return true;
        }

        Boolean IConMonValueManager.ShouldApplyReceivedState(Object value)
        {
            // Stops a report of the old state from overwriting a value the user asked for but that
            // hasn't been sent yet.
            if (HasPendingRequest) return false;

            return true;
        }

        private void OnResendDelayElapsed(Task task)
        {
            // Uses the same lock as RequestSetState, so a delayed send and a new request never run
            // SendIfChanged together.
            lock (sync)
            {
                SendIfChanged();
            }
        }
    }
}

#pragma warning restore 1591 // Warning CS1591: Missing XML comment for publicly visible type or member
