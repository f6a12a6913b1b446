/*
 * Represents a Zenbenia device that sends channel-set commands and status requests through its
 * DeviceController and passes incoming vendor messages to an attached IMessageProcessor. Each
 * channel-set command starts a one-shot timer, and incoming messages are dropped until it elapses.
 * The elapsed timer then sends a fresh status request and closes the window, so the reply showing
 * the new settings gets processed. Status is also requested when the device id or online state
 * changes.
 */
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteZenbeniaVendor.Implementation;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Constants = PRIRORA.DanteZenbeniaVendor.Implementation.Constants;
using System.Threading;

namespace PRIRORA.DanteZenbeniaVendor.Device
{
    public class ZenbeniaConMonDevice : ConMonDevice
    {

        /// <summary>
        /// Each caller's token marks one buffering request, and the device counts as buffering
        /// while any token remains.
        /// </summary>
        private readonly HashSet<object> bufferingTokens = new HashSet<object>();
        private readonly DeviceController deviceController;
        private readonly object bufferingLock = new object();
        private readonly object deviceContext;

        public ZenbeniaConMonDevice(DeviceConstructionArguments constructionArguments, DeviceController deviceController) : base(constructionArguments)
        {
            this.deviceController = deviceController;
            deviceContext = constructionArguments.DeviceContext;
        }

        private static readonly int ValidationDelayMilliseconds = 1024;
        private static readonly object validationLock = new object();
        private IMessageProcessor messageProcessor;
        /// <summary>
        /// Static, so one timer, and one window in which messages are dropped, is shared by every
        /// instance of this class.
        /// </summary>
        private static Timer validationTimer;

        public void SetMessageProcessor(IMessageProcessor messageProcessor)
        {
            this.messageProcessor = messageProcessor;
        }

        // This could be a part of ConMonDevice
        public override bool IsBuffering
        {
            get
            {
                lock (bufferingLock)
                {
                    return bufferingTokens.Count != 0;
                }
            }
        }

        public override bool StartBuffering(object token)
        {
            // Returns false for a token already held and leaves the set unchanged.
            lock (bufferingLock)
                return bufferingTokens.Add(token);
        }

        public override bool StopBuffering(object token)
        {
            lock (bufferingLock)
            {
                // Returns false for a token that was never added or has already been removed.
                if (!bufferingTokens.Remove(token))
                    return false;
            }
            return true;
        }

        private void StartValidationTimer()
        {
            lock (validationLock)
            {
                validationTimer?.Dispose();
                // Created without a due time, so it does not fire until Change schedules one run
                // after 1024 ms with no period. A repeat command disposes the old timer and
                // restarts the wait, so commands at 0 and 500 ms end the window near 1524 ms.
                validationTimer = new Timer(OnValidationTimerElapsed);
                validationTimer.Change(ValidationDelayMilliseconds, Timeout.Infinite);
            }
        }

        public void SendChannelSetCommand(byte channel, ushort gain, bool pad, bool phantom)
        {
            if (IsOnline)
            {
                if (DeviceId?.IsValid ?? false)
                {
                    deviceController.SendChannelSetCommand(Name, channel, gain, pad, phantom);
                    StartValidationTimer();
                }
            }
        }

        internal void ProcessDeviceMessage(DeviceMessage message)
        {
            bool canProcess;
            lock (validationLock)
            {
                // Messages that arrive while a timer is pending are dropped, not queued.
                canProcess = validationTimer == null;
            }
            if (canProcess)
            {
                messageProcessor?.ProcessDeviceMessage(message);
            }
        }

        public void RequestDeviceState()
        {
            if (IsOnline)
            {
                if (DeviceId?.IsValid ?? false)
                {
                    deviceController.RequestDeviceStatus(Name);
                }
            }
        }

        /// <summary>
        /// Status is requested before the base handler runs, and RequestDeviceState sends nothing
        /// unless the device is online with a valid id.
        /// </summary>
        protected override void OnDeviceIdChanged()
        {
            RequestDeviceState();
            base.OnDeviceIdChanged();
        }

        protected override void OnIsOnlineChanged()
        {
            RequestDeviceState();
            base.OnIsOnlineChanged();
        }

        protected override void OnIsOnlineAmbiguousChanged()
        {
            RequestDeviceState();
            base.OnIsOnlineAmbiguousChanged();
        }

        private void OnValidationTimerElapsed(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ZenbeniaConMonDevice.StartValidationTask");

                // Status is requested before the timer is cleared, so the reply cannot be
                // processed before the window closes.
                RequestDeviceState();
            }
            catch (Exception ex)
            {
                // Logged rather than rethrown, since an exception escaping a timer callback would
                // end the process.
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"RequestDeviceState failed with {ex}");
            }
            finally
            {
                // Cleared under validationLock, also when the request throws, and only if no newer
                // set command replaced this timer.
                lock (validationLock)
                {
                    // The single-argument Timer constructor passes the timer itself as state, so
                    // this matches only the timer that fired.
                    if (ReferenceEquals(validationTimer, state))
                    {
                        validationTimer.Dispose();
                        validationTimer = null;
                    }
                }
                ThreadManager.ClearDebugName();
            }
        }
    }
}
