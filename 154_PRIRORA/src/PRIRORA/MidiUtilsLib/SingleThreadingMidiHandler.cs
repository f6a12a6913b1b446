/*
 * Receives MIDI messages by queuing them instead of processing them on the caller's thread. Every
 * instance shares one static PcDataQueue, created with ThreadPriority.Highest. Its callback,
 * ProcessQueuedMessage, hands each message back through DoRx to the handler that queued it. Show
 * prints both a per-instance counter and a total counter.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JetBrains.Annotations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MidiUtilsLib
{
    public class SingleThreadingMidiHandler : MidiHandler
    {
        #region Construction
        public SingleThreadingMidiHandler([NotNull] IMidiPort midiPort)
            : base(midiPort)
        { }
        #endregion

        #region Fields
        private static readonly SeverityTraceSource TheTraceSource = new SeverityTraceSource("SingleThreadMidiHandler", SourceLevels.Information);

        /// <summary>
        /// Static, so messages from all instances go through this one queue.
        /// </summary>
        private static readonly PcDataQueue<QueuedMessage> TheSingleThreadReceiveQueue =
            new PcDataQueue<QueuedMessage>("Single Thread MIDI RX Queue", TheTraceSource, ProcessQueuedMessage, ThreadPriority.Highest);

        /// <summary>
        /// Counts messages enqueued by this instance, whereas TheTotalMessageCount counts messages
        /// the queue callback has processed across all instances. The two can differ while messages
        /// are still pending.
        /// </summary>
        private int myMessageCount;

        private static int TheTotalMessageCount;

        /// <summary>
        /// Pairs a message with its handler so the shared static callback can route it back.
        /// </summary>
        private class QueuedMessage
        {
            private readonly MidiHandler myMidiHandler;
            private readonly byte[] myMessage;

            public QueuedMessage([NotNull] MidiHandler midiHandler, [NotNull] byte[] message)
            {
                myMidiHandler = midiHandler;
                myMessage = message;
            }

            public MidiHandler MidiHandler
            {
                get
                {
                    return myMidiHandler;
                }
            }

            public byte[] Message
            {
                get
                {
                    return myMessage;
                }
            }
        }
        #endregion

        #region StaticMethods
        /// <summary>
        /// The cast holds for messages queued by RxSingleMessage, which passes this.
        /// </summary>
        private static void ProcessQueuedMessage([NotNull] QueuedMessage queuedMessage)
        {
            TheTotalMessageCount++;

            // ReSharper disable once PossibleNullReferenceException
            ((SingleThreadingMidiHandler)queuedMessage.MidiHandler).DoRx(queuedMessage.Message);
        }
        #endregion

        #region IMidiHandler
        public override void RxSingleMessage([NotNull] byte[] message)
        {
            myMessageCount++;

            TheSingleThreadReceiveQueue.Enqueue(new QueuedMessage(this, message));
        }
        #endregion

        #region IShow
        public override void Show([NotNull] string preamble)
        {
            base.Show(preamble);

            Console.WriteLine(string.Format("{0}Messages received by this handler: {1}", preamble, myMessageCount));
            Console.WriteLine(string.Format("{0}Messages received by all single-threaded handlers: {1}", preamble, TheTotalMessageCount));
        }
        #endregion
    }
}
