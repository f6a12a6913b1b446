using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.MidiUtilsLib
{
    /// <summary>
    /// MIDI Sequence.
    /// </summary>
    public class MidiSequence
    {
        private readonly List<MidiMessage> m_MidiMessages;

        /// <summary>
        /// Create a sequence with a single MIDI message.
        /// </summary>
        /// <param name="msg">A single MIDI message to send.</param>
        public MidiSequence(MidiMessage msg)
        {
            if (msg != null)
            {
                m_MidiMessages = new List<MidiMessage>
                                     {
                                         msg
                                     };
            }
            else
            {
                // msg is null.
                m_MidiMessages = new List<MidiMessage>();
            }
        }

        /// <summary>
        /// Create sequence with two messages.
        /// </summary>
        /// <param name="firstMsg">First message @ 0 MS delay.</param>
        /// <param name="secondMsg">Second message.</param>
        public MidiSequence(MidiMessage firstMsg, MidiMessage secondMsg)
        {
            m_MidiMessages = new List<MidiMessage>(2)
                               {
                                   firstMsg,
                                   secondMsg
                               };
        }

        /// <summary>
        /// Make MidiSequence from list of MIDI messages, multi-sequence.
        /// </summary>
        /// <param name="msgs">Enumerable series of MidiMessages to queue.</param>
        public MidiSequence(params MidiMessage[] msgs)
        {
            // A null params array throws here; null entries are kept and would fail later in
            // ToBinary or Equals.
            m_MidiMessages = msgs.ToList();
        }

        /// <summary>
        /// Make MidiSequence from enumerable series of MIDI messages.
        /// </summary>
        /// <param name="msgs">Enumerable series of MidiMessages to queue.</param>
        public MidiSequence(IEnumerable<MidiMessage> msgs)
        {
            m_MidiMessages = msgs.ToList();
        }

        /// <summary>
        /// Make MidiSequence from two MIDI sequences.
        /// </summary>
        /// <param name="firstSequence">First sequence to send.</param>
        /// <param name="secondSequence">Second sequence to send.</param>
        public MidiSequence(MidiSequence firstSequence, MidiSequence secondSequence)
        {
            // The assert does not stop execution here, so a null argument still throws on the next
            // lines.
            PriroraAssert.Assert(firstSequence != null && secondSequence != null, "MidiSequence(MidiSequence, MidiSequence) given null sequence.");

            var sq1 = firstSequence.m_MidiMessages;
            var sq2 = secondSequence.m_MidiMessages;

            m_MidiMessages = new List<MidiMessage>(sq1.Count + sq2.Count);
            m_MidiMessages.AddRange(sq1);
            m_MidiMessages.AddRange(sq2);
        }

        /// <summary>
        /// Make MidiSequence from enumerable series of MIDI sequences. (Multiple MidiSequences passed as a list.)
        /// </summary>
        /// <param name="midiSequences">Enumerable series of MidiSequences to queue.</param>
        public MidiSequence(params MidiSequence[] midiSequences)
        {
            m_MidiMessages = new List<MidiMessage>();
            foreach (var midiSequence in midiSequences)
            {
                // Null sequences are skipped, unlike the two-sequence constructor.
                if (midiSequence != null)
                {
                    m_MidiMessages.AddRange(midiSequence.m_MidiMessages);
                }
            }
        }

        /// <summary>
        /// Constructs empty object.
        /// </summary>
        public MidiSequence()
        {
            m_MidiMessages = new List<MidiMessage>();
        }

        /// <summary>
        /// Count of messages in sequence.
        /// </summary>
        public int Count
        {
            get { return m_MidiMessages.Count; }
        }

        /// <summary>
        /// Get sequence.
        /// </summary>
        public IReadOnlyList<MidiMessage> MidiMessages
        {
            // This exposes the live list as read-only; later Add calls show through to holders of
            // this reference.
            get { return m_MidiMessages; }
        }

        /// <summary>
        /// Add new MIDI message with zero delay afterwards.
        /// </summary>
        /// <param name="newMsg">New message to append to list.</param>
        public void Add(MidiMessage newMsg)
        {
            m_MidiMessages.Add(newMsg);
        }

        /// <summary>
        /// Add new MIDI message with zero delay afterwards.
        /// </summary>
        /// <param name="newSequence">New sequence of messages to append to list.</param>
        public void Add(MidiSequence newSequence)
        {
            // A null newSequence throws here.
            m_MidiMessages.AddRange(newSequence.m_MidiMessages);
        }

        /// <summary>
        /// Generate a human readable string describing the MIDI sequence.
        /// </summary>
        /// <returns>A human readable string describing the MIDI sequence.</returns>
        public override string ToString()
        {
            if (m_MidiMessages.Count != 0)
            {
                // Aggregate is only safe because the list was checked as non-empty; it throws on
                // an empty sequence.
                return "\n" + m_MidiMessages.Select(nn => nn.ToString()).Aggregate((aa, bb) => aa + ",\n" + bb) + "\n";
            }

            return "\n<Empty Sequence>\n";
        }

        public override bool Equals(object obj)
        {
            var midiSequence = obj as MidiSequence;
            return midiSequence != null && Equals(midiSequence);
        }

        protected bool Equals(MidiSequence other)
        {
            // Element-wise Equals relies on each message type's own Equals; types without an
            // override compare by reference.
            return Count == other.Count && Enumerable.Range(0, Count).Select(CheckComponent).All(nn => nn);

            bool CheckComponent(int nn)
            {
                return m_MidiMessages.ElementAt(nn).Equals(other.m_MidiMessages.ElementAt(nn));
            }
        }

        public override int GetHashCode()
        {
            // This hashes the message count, so sequences that are Equal get the same hash code.
            return m_MidiMessages == null
                       ? 0
                       : m_MidiMessages.Count;
        }
    }
}
