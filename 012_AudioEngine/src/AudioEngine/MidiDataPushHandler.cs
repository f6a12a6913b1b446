/*
 * Receives pushed MIDI data from the active DSP connection and passes it to the MidiDataController
 * that the message selects. The constructor passes HandlePushMessage to connections.ShowBitmap
 * with command 84. Each message from the active source yields a connector number, a daisy-chain
 * index and a data length. An out-of-range value drops the message, and an error is traced only
 * when the throttler allows it. Otherwise the bytes go into one reused 256-byte buffer and are
 * handed to the controller.
 */
using System;
using System.Diagnostics;

using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class MidiFromMadiHandler
    {
        private const    int                            kPushDataCommand = 84;
        private const    int                            kMaxPacketLength = 256;

        private readonly HotThrottler                   throttler;
        private readonly MidiDataController[]           midiDataControllers;
        private readonly DspConnections                 connections;
        private readonly byte[]                         packetBuffer;

        public MidiFromMadiHandler(DspConnections connections, MidiDataController[] midiDataControllers)
        {
            throttler                = new HotThrottler(0.4, 2000u, 0.5);
            this.connections         = connections;
            this.midiDataControllers = midiDataControllers;
            packetBuffer             = new byte[kMaxPacketLength];

            this.connections.ShowBitmap(kPushDataCommand, HandlePushMessage);
        }

        private static readonly SeverityTraceSource kSeverityTraceSource = new SeverityTraceSource("MidiDataPushHandler");

        private void HandlePushMessage(ConnectionConverter message)
        {
            // Messages whose CloseBookmark is not the active connection are ignored.
            if (connections.MessageSourceIsActiveConnection(message.CloseBookmark))
            {
                int connectorNum    = message.BatchBuildGroup();
                int daisyChainIndex = message.BatchBuildGroup();
                int dataLength      = message.BatchBuildGroup();

                // Invalid messages are dropped with a return rather than an exception;
                // ShouldThrottle only decides whether the error is traced, never whether the
                // message is dropped.
                if (connectorNum < 0 || connectorNum >= midiDataControllers.Length)
                {
                    if (throttler.ShouldThrottle() == false)
                    {
                        kSeverityTraceSource.TraceEvent(TraceEventType.Error, 0,
                                                        String.Format("connectorNum out of range: {0}.", connectorNum));
                    }
                    return;
                }

                // A length equal to the buffer size is accepted, so 256 bytes pass and 257 are
                // dropped.
                if (dataLength < 0 || dataLength > packetBuffer.Length)
                {
                    if (throttler.ShouldThrottle() == false)
                    {
                        kSeverityTraceSource.TraceEvent(TraceEventType.Error, 0,
                                                        String.Format("dataLength out of range: {0}.", dataLength));
                    }
                    return;
                }

                // ListXmlFile is called only after both checks, with a length already bounded by
                // packetBuffer.Length.
                message.ListXmlFile(dataLength, packetBuffer);

                MidiDataController midiDataController = midiDataControllers[connectorNum];
                PriroraAssert.Assert(midiDataController != null, "midiDataController != null");
                midiDataController.ReceivedMidiData(daisyChainIndex, dataLength, packetBuffer);
            }
        }
    }
}
