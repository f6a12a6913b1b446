using System;

namespace PRIRORA.MidiUtilsLib
{
    /// <summary>
    ///     Handles MIDI Rx and Tx.
    /// </summary>
    public partial class MidiHandler
    {
        /// <summary>
        ///     Public constructor for MidiHandler.
        /// </summary>
        /// <param name="midiPort">Driver for MIDI port.</param>
        public MidiHandler(IMidiPort midiPort)
        {
            m_MidiPort = midiPort;
        }

        /// <summary>
        ///     MIDI Port of MidiHandler.
        /// </summary>
        public IMidiPort MidiPort
        {
            get { return m_MidiPort; }
        }

        /// <summary>
        ///     Event fired when MidiInterafe installed changes.
        /// </summary>
        public event EventHandler MidiInterfaceInstalledChanged;

        /// <summary>
        ///     Sets MidiInterfac installed and fires MidiInterafeInstalledChanged event.
        /// </summary>
        private IMidiInterface MidiInterface
        {
            get { return m_MidiInterface; }
            set
            {
                m_MidiInterface = value;
                MidiInterfaceInstalledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Is there a MIDI interface installed?
        /// </summary>
        public bool MidiInterfaceInstalled
        {
            get { return m_MidiInterface != null; }
        }

        /// <summary>
        ///     Install MIDI interface.
        /// </summary>
        /// <param name="midiInterface">MIDI interface to install.</param>
        public void InstallMidiInterface(IMidiInterface midiInterface)
        {
            // Remove old interface's reference to MidiHandler.
            IMidiInterface oldMidiInterface = MidiInterface;
            // Only clear the old interface's back-reference if it still points at this handler;
            // another handler may have taken it over since.
            if (oldMidiInterface != null && ReferenceEquals(oldMidiInterface.MidiHandler, this))
            {
                oldMidiInterface.MidiHandler = null;
            }

            // Assigning through the property fires MidiInterfaceInstalledChanged, including when
            // the same or a null interface is installed.
            MidiInterface = midiInterface;
            if (midiInterface != null)
            {
                midiInterface.MidiHandler = this; // Give new MIDI interface a reference to MidiHandler.
                // Each install gets a fresh receiver bound to the new interface, so incoming
                // messages are never routed to the replaced one.
                m_MidiReceiver = new MidiReceiver(midiInterface);
            }
            else
            {
                // With no interface installed, DoRx drops incoming messages because the receiver
                // is null.
                m_MidiReceiver = null;
            }
        }

        /// <summary>
        ///     Transmit MIDI message.
        /// </summary>
        /// <param name="msg">Binary MIDI message.</param>
        /// <param name="msDelayAfterSend">Milliseconds to wait after sending (before returning).</param>
        public void TxMsg(byte[] msg, int msDelayAfterSend = 0)
        {
            MidiPort.TxMsg(msg, msDelayAfterSend);
        }

        /// <summary>
        ///     Transmit a MIDI sequence.
        /// </summary>
        public void TxMidiSequence(MidiSequence midiSequence)
        {
            if (midiSequence == null)
            {
                return;
            }

            var midiMessages = midiSequence.MidiMessages;
            var messageCount = midiMessages.Count;
            // Normal messages accumulate here and go out as one port write, until a delay message
            // or the end of the sequence forces a send.
            var msgBuf = new System.Collections.Generic.List<byte>(12);
            for (var i = 0; i < messageCount; i++)
            {
                var midiMessage = midiMessages[i];
                var delay = 0;

                // A delay message contributes no bytes; it only flushes what is buffered and makes
                // the port wait afterwards.
                if (midiMessage.MessageId == MidiMsgId.PriroraTxDelay)
                {
                    // Process delay special case
                    if (midiMessage is PriroraMidiTxDelayMessage delayMessage)
                    {
                        delay = delayMessage.DelayDuration;
                    }
                    else
                    {
                        // A mismatched delay message leaves delay at 0, so it is treated as a
                        // no-op unless it is the last entry.
                        UtilsLib.PriroraAssert.Assert(false, "MidiHandler.TxMidiSequence got PriroraTxDelay but message isn't an PriroraMidiTxDelayMessage: " + midiMessage.GetType());
                    }
                }
                else
                {
                    // this is a normal message - do not delay after just adding it
                    msgBuf.AddRange(midiMessage.ToBinary());
                }

                // send what is in msgBuf if we are at the end or we have a delay
                var messageBufferShouldBeSent = i == messageCount - 1 || delay != 0;
                // A zero-length delay does not flush. For example, [NoteOn, Delay 10, NoteOn]
                // sends 3 bytes then waits 10 ms, then sends the last 3 bytes.
                if (messageBufferShouldBeSent)
                {
                    // A sequence ending in delays after a flush sends an empty array with the
                    // delay; an empty sequence sends nothing.
                    TxMsg(msgBuf.ToArray(), msDelayAfterSend: delay);
                    if (i != messageCount - 1)
                    {
                        // The buffer is not cleared after the final send, and nothing else reads
                        // it afterwards.
                        msgBuf.Clear();
                    }
                }
            }
        }

        /// <summary>
        ///     Receive single MIDI message. ("Single" implies no need for buffering.)
        /// </summary>
        /// <param name="message">MIDI message to send to RxSingleMessage.</param>
        protected void DoRx(byte[] message)
        {
            // Messages received before an interface is installed are silently dropped.
            m_MidiReceiver?.RxSingleMessage(message);
        }

        /// <summary>
        ///     Receive single MIDI message. ("Single" implies no need for buffering.)
        ///     MidiHandler default implementation.
        ///     Derivd implementations should call DoRx(byte[] message)
        /// </summary>
        /// <param name="message">MIDI message to send to RxSingleMessage.</param>
        public virtual void RxSingleMessage(byte[] message)
        {
            DoRx(message);
        }

        /// <summary>
        ///     Retransmit data to the MIDI port.
        /// </summary>
        /// <param name="data"></param>
        public void Retransmit(byte[] data)
        {
            // This does nothing when no interface is installed.
            m_MidiInterface?.ReceiveRetransmit(data);
        }

        /// <summary>
        ///     Write MidiHandler's accessible info to console.
        ///     e.g. Can be overriden by derived classes and call to base.Show(preamble) is OK.
        /// </summary>
        /// <param name="preamble">String to append to beginning of lines.</param>
        public virtual void Show(string preamble)
        {
            if (m_MidiInterface != null)
            {
                Console.WriteLine(string.Format("{0}Midi Interface: {1}", preamble, m_MidiInterface));
            }
            else
            {
                Console.WriteLine(preamble + "Midi Interface is NULL.");
            }

            if (m_MidiReceiver != null)
            {
                Console.WriteLine(string.Format("{0}Midi Receiver: {1}", preamble, m_MidiReceiver));
            }
            else
            {
                Console.WriteLine(preamble + "Midi Receiver is NULL.");
            }
        }

        private IMidiInterface m_MidiInterface;
        private MidiReceiver m_MidiReceiver;
        private readonly IMidiPort m_MidiPort;
    }
}
