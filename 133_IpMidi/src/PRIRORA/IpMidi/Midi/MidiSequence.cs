/*
 * Ordered, growable list of MidiMessage objects with value equality. Constructors accept one or
 * two messages, arrays, enumerables or other sequences and copy their messages into a new list.
 * Add appends a message or another sequence's messages. Equality compares messages pairwise in
 * order through EqTo, and the hash uses only the count, so equal sequences hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;


namespace PRIRORA.IpMidi.Midi
{
    public class MidiSequence
    {
        private readonly List<MidiMessage> messages_;



        public MidiSequence(MidiMessage msg)
        {
            messages_ = new List<MidiMessage> { msg };
        }


        public MidiSequence(MidiMessage firstMsg, MidiMessage secondMsg)
        {
            messages_ = new List<MidiMessage>(2) { firstMsg, secondMsg };
        }


        public MidiSequence(params MidiMessage[] msgs)
        {
            // A null array makes ToList throw ArgumentNullException, and the same holds for a null
            // enumerable below.
            messages_ = msgs.ToList();
        }


        public MidiSequence(IEnumerable<MidiMessage> msgs)
        {
            messages_ = msgs.ToList();
        }


        /// <summary>
        /// With exactly two sequence arguments, C# picks this overload over the params one, so
        /// nulls here are asserted against rather than skipped as in the params overload.
        /// </summary>
        public MidiSequence(MidiSequence firstSequence, MidiSequence secondSequence)
        {
            PriroraAssert.Assert((firstSequence != null) && (secondSequence != null), "MidiSequence(MidiSequence, MidiSequence) given null sequence.");
            List<MidiMessage> firstList = firstSequence.messages_;
            List<MidiMessage> secondList = secondSequence.messages_;
            messages_ = new List<MidiMessage>(firstList.Count + secondList.Count);
            messages_.AddRange(firstList);
            messages_.AddRange(secondList);
        }


        public MidiSequence(params MidiSequence[] midiSequences)
        {
            messages_ = new List<MidiMessage>();
            foreach (var midiSequence1 in midiSequences)
            {
                if (midiSequence1 != null)
                    messages_.AddRange(midiSequence1.messages_);
            }
        }


        public MidiSequence()
        {
            messages_ = new List<MidiMessage>();
        }


        public int Count
        {
            get
            {
                return messages_.Count();
            }
        }


        public IReadOnlyList<MidiMessage> MidiMessages
        {
            get 
            {
                // Returns the live list, so later Add calls are visible to anyone already holding
                // it.
                return messages_;
            }
        }


        public void Add(MidiMessage newMsg)
        {
            messages_.Add(newMsg);
        }


        public void Add(MidiSequence newSequence)
        {
            messages_.AddRange(newSequence.messages_);
        }



        public override string ToString()
        {
            // Puts each message on its own line, joined by a comma and newline, with a newline
            // before and after; an empty sequence gives two newlines.
            return "\n" + string.Join(",\n", messages_.Select(msg => msg.ToString())) + "\n";
        }


        public override bool Equals(object obj)
        {
            var midiSequenceObj = obj as MidiSequence;
            return (midiSequenceObj != null) && Equals(midiSequenceObj);
        }


        protected bool Equals(MidiSequence other)
        {
            // Counts are compared first, then each position must match, so [NoteOn, NoteOff] and
            // [NoteOff, NoteOn] built from equal messages are not equal.
            return Count == other.Count && Enumerable.Range(0, Count).Select(i 
                => messages_.ElementAt(i).EqTo(other.messages_.ElementAt(i))).All(b => b);
        }


        /// <summary>
        /// Hashes by message count, so two sequences that compare equal always give the same
        /// hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return (messages_ != null) ? messages_.Count : 0;
        }
    }
}
