/*
 * Routes MIDI data from message 84 to the MidiDataController for each connector. Only messages
 * from the active connection are handled. Each message carries a U16 connector number, size and
 * index. These are checked before the payload is copied into a shared 256-byte buffer and passed
 * on. Rejected messages are logged only when the one shared throttle allows it.
 */
using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.PacMech;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class ProjectDictionary
    {
        private static readonly SeverityTraceSource log = new SeverityTraceSource("MidiDataPushHandler");
        private readonly DspConnections dspConnections;
        private readonly MidiDataController[] midiDataControllers;
        /// <summary>
        /// One throttle serves both range errors, so a burst of one kind can suppress log lines for
        /// the other.
        /// </summary>
        private readonly HotThrottler errorThrottle = new HotThrottler(0.4, 2000, 0.5);
        /// <summary>
        /// The same buffer is reused for every message and passed to the controller by reference,
        /// so the next message can overwrite its contents.
        /// </summary>
        private readonly Byte[] rxdData = new Byte[256];

        public ProjectDictionary(DspConnections parentUri, MidiDataController[] midiDataControllers)
        {
            this.dspConnections = parentUri;
            this.midiDataControllers = midiDataControllers;
            this.dspConnections.RegisterNetReceiver(84, this.HandleNetMsgBlaPushMidiData);
        }

        private void HandleNetMsgBlaPushMidiData(NetMessage netMessage)
        {
            if (this.dspConnections.MessageSourceIsActiveConnection(netMessage.Connection))
            {
                // parse message for standard fields
                int connectorNum = netMessage.ReadU16();
                int size = netMessage.ReadU16();
                int index = netMessage.ReadU16();
                // connectorNum indexes midiDataControllers directly, and it comes from a U16 read,
                // so only the upper bound needs checking.
                if (connectorNum >= this.midiDataControllers.Length)
                {
                    if (!this.errorThrottle.ShouldThrottle())
                    {
                        log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"connectorNum out of range: {connectorNum}.");
                    }
                    return;
                }

                // Index and size are checked against the 256-byte buffer, each alone and as a sum,
                // so index 200 with size 100 is rejected.
                if (index >= this.rxdData.Length || size > this.rxdData.Length || index + size > this.rxdData.Length)
                {
                    if (!this.errorThrottle.ShouldThrottle())
                    {
                        log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"MIDI data index/size out of range: index={index}, size={size}.");
                    }
                    return;
                }

                // extract MIDI data payload from message
                netMessage.Read(index, this.rxdData);

                // pass to MidiDataController to process
                MidiDataController midiDataController = this.midiDataControllers[connectorNum];
                // A slot within range may still hold null; the assert states that every connector
                // in range must have a controller.
                PriroraAssert.Assert(midiDataController != null, "midiDataController != null");
                // ReSharper disable once PossibleNullReferenceException - false positive, checked above with an assert
				midiDataController.ReceivedMidiData(size, index, this.rxdData);
            }
        }
    }
}
