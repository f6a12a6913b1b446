/*
 * Wraps a ConMon device so callers can send status requests, device actions and device or channel
 * commands through a DeviceController, and passes unit-change reports from the gateway to an
 * attached IMessageProcessor. Every command sent restarts one shared one-shot timer. While it
 * runs, incoming unit-change reports are dropped, and when it fires the device is asked for its
 * full state. The gateway subscribes to the message handler singleton, finds the registered
 * devices matching each message's device id and hands them the unit-change bodies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using static PRIRORA.DanteBrineLinVendor.Implementation.Constants;
using PRIRORA.DanteBrineLinVendor.Implementation.Messaging;
using PRIRORA.DanteBrineLinVendor.Implementation;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using MessageEventArgs = PRIRORA.DanteBrineLinVendor.Implementation.MessageEventArgs;

namespace PRIRORA.DanteBrineLinVendor.Device
{
    /// <summary>
    /// An interface implemented by the entity that processes received control messages forwarded from BrineLinConMonDevice.
    /// </summary>
    public interface IMessageProcessor
    {
        void ProcessUnitChangeMessage(UnitChangeMessage message);
        void ProcessCommandMessage(CommandMessage message);
    }

    /// <summary>
    /// A class that represents and wraps a ConMon.Device.
    /// </summary>
    public class BrineLinConMonDevice : ConMonDevice
    {
        /// <summary>
        /// Each caller registers its own token, and the device counts as buffering while at least
        /// one token is held, so starts from different callers don't cancel each other.
        /// </summary>
        private readonly HashSet<object> bufferingTokens = new HashSet<object>();

        private readonly Object bufferingLock = new Object();
        private readonly DeviceController deviceController;
        private readonly object deviceContext;

        private IMessageProcessor messageProcessor;

        internal BrineLinConMonDevice(DeviceConstructionArguments constructionArguments, DeviceController deviceController)
            : base(constructionArguments)
        {
            this.deviceController = deviceController;
            deviceContext = constructionArguments.DeviceContext;
        }

        public void SetMessageProcessor(IMessageProcessor messageProcessor)
        {
            this.messageProcessor = messageProcessor;
        }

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

        /// <summary>
        /// Returns false when the token is already held, so a duplicate start adds nothing and
        /// needs only one stop.
        /// </summary>
        public override bool StartBuffering(object token)
        {
            lock (bufferingLock)
            {
                return bufferingTokens.Add(token);
            }
        }

        /// <summary>
        /// Returns false when the token was not held; buffering ends only once the last token is
        /// removed.
        /// </summary>
        public override bool StopBuffering(object token)
        {
            lock (bufferingLock)
            {
                if (!bufferingTokens.Remove(token))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Static, so one timer is shared by every device instance: a command to any device
        /// restarts it and pauses report forwarding for all of them. Null means no validation is
        /// pending.
        /// </summary>
        private static Timer validationTimer;

        private static readonly Object validationTimerLock = new Object();
        /// <summary>
        /// Worked example: commands sent at 0 ms and 500 ms leave only the second timer, which
        /// fires at about 1524 ms; unit-change reports arriving before then are not forwarded.
        /// </summary>
        private static readonly int validationDelayMs = 1024;

        /// <summary>
        /// Sends a request to the Device to send its complete state back to us.
        /// </summary>
        public void RequestDeviceState()
        {
            // Nothing is sent while offline or when the device id is null or not valid.
            if (IsOnline == false || (DeviceId?.IsValid ?? false) == false)
                return;

            deviceController.SendStatusRequest(Name);
        }

        public void SendDeviceAction(Command command)
        {
            // Only the online check applies here, unlike RequestDeviceState, and the timer is
            // restarted only after the command is handed to the controller.
            if (IsOnline == false)
                return;

            deviceController.SendDeviceAction(Name, command);

            StartValidationTimer();
        }

        public void SendDeviceCommand(Command command, short value)
        {
            if (IsOnline == false)
                return;

            deviceController.SendDeviceCommand(Name, command, value);

            StartValidationTimer();
        }

        public void SendChannelCommand(Command command, byte channel, byte value)
        {
            if (IsOnline == false)
                return;

            deviceController.SendChannelCommand(Name, command, channel, value);

            StartValidationTimer();
        }

        private void StartValidationTimer()
        {
            lock (validationTimerLock)
            {
                // Disposing the previous timer means only the newest command's delay counts; an
                // old callback already running clears nothing, because of the reference check in
                // its finally block.
                validationTimer?.Dispose();
                // A period of -1 makes the timer fire once; the timer itself is passed as the state.
                validationTimer = new Timer(OnValidationTimerElapsed);
                validationTimer.Change(validationDelayMs, -1);
            }
        }

        private void OnValidationTimerElapsed(object state)
        {
            // Exceptions are caught and traced because this runs on a thread-pool timer thread,
            // where an unhandled exception would end the process.
            try
            {
                // The debug name set here is cleared in the finally block on every path.
                ThreadManager.AddAndSetDebugName("BrineLinConMonDevice.StartValidationTask");

                RequestDeviceState();
            }
            catch (Exception ex)
            {
                this.TraceSource.TraceEvent(TraceEventType.Error, 0, $"RequestDeviceState failed with {ex}");
            }
            finally
            {
                // Reports are forwarded again once this is null. Only the timer that fired is
                // cleared, so a newer one from StartValidationTimer stays in place.
                lock (validationTimerLock)
                {
                    if (ReferenceEquals(validationTimer, state))
                        validationTimer = null;
                }
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The timer field is read under its lock, but the processor is called outside it so
        /// processing does not hold up command sending; with no processor set, the message is
        /// dropped.
        /// </summary>
        internal void ForwardUnitChangeMessage(UnitChangeMessage message) 
        {
            var canForward = false;
            lock (validationTimerLock)
            {
                canForward = validationTimer == null;
            }
            if (canForward)
                this.messageProcessor?.ProcessUnitChangeMessage(message);
        }

        protected override void OnDeviceIdChanged()
        {
            // Each state change asks for fresh state before the base handling; RequestDeviceState
            // itself skips the request unless the device is online with a valid id.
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
    }

    public sealed class BrineLinConMonMessagingGateway : ConMonMessagingGateway<DeviceController>
    {
        public BrineLinConMonMessagingGateway()
        {
            MessageHandler.Instance.ReceivedMessage += MessageHandler_ReceivedMessage;
        }

        private void MessageHandler_ReceivedMessage(
          object sender,
          MessageEventArgs e)
        {
            SolteRen.DeviceId id = e.DeviceId;
            BrineLinConMonDevice[] devices;
            // The registry lookup and filtering run under the base gateway's lock, and forwarding
            // happens after the lock is released.
            lock (m_lock) 
            {
                ConMonDevice[] device = DeviceRegistry.Instance.GetDevices(id);
                // Only devices of this class are kept; a null lookup result and an empty filtered
                // list both lead to the warning and no forwarding.
                devices = device !=  null ? device.OfType<BrineLinConMonDevice>().ToArray<BrineLinConMonDevice>() : null;
                if (devices == null || ((IEnumerable<BrineLinConMonDevice>)devices).Any<BrineLinConMonDevice>() != true)
                {
                    this.TraceEvent(TraceEventType.Warning, string.Format("BrineLinConMonMessagingGateway.MessageHandler_ReceivedMessage({0}): no known device to forward instruction to.", (object)id));
                    return;
                }
            }
            foreach (BrineLinConMonDevice conMonDevice in devices)
            {
                this.TraceEvent(TraceEventType.Verbose, string.Format("BrineLinConMonMessagingGateway.MessageHandler_ReceivedMessage({0}): forwarding instruction to {1}.", (object)id, (object)conMonDevice));
                // Only unit-change messages whose event args carry a UnitChangeMessage body are
                // forwarded; other message types are only traced.
                if (e.Header.Type == DanteBrineLinVendor.Implementation.Constants.Type.UnitChange)
                {
                    UnitChangeMessageEventArgs changeMessageEventArgs = e as UnitChangeMessageEventArgs;
                    if (changeMessageEventArgs != null)
                        conMonDevice.ForwardUnitChangeMessage(changeMessageEventArgs.Body);
                }
            }
        }

        // Overrides ConMonMessagingGateway

        /// <summary>
        /// Constructs a DeviceController for a given conmon client.
        /// </summary>
        protected override DeviceController BuildDeviceController(Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null);
            return new DeviceController(conMonClient);
        }

        /// <summary>
        /// Constructs a ConMonDevice for a given DeviceConstructionArguments and DeviceController.
        /// </summary>
        protected override ConMonDevice BuildConMonDevice(DeviceConstructionArguments constructionArguments, DeviceController deviceController)
        {
            PriroraAssert.Assert(deviceController != null);
            return new BrineLinConMonDevice(constructionArguments, deviceController);
        }
    }
}
