/*
 * Holds automation values for a run of consecutive frames, one value per frame starting at
 * StartFrameCount. It is serialised by protobuf-net, with the start as field 1 and the values as
 * field 2. Packets can be chained through NextPacket, which can be set only once and is not
 * serialised.
 */
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    [ProtoContract]
    internal class AutoPacket
    {
        private int m_startFrameCount;

        [ProtoMember(2)]
        private readonly ValueEventArgs[] m_values;

        private AutoPacket m_nextPacket;

        public AutoPacket(int startFrameCount, ValueEventArgs[] values)
        {
            StartFrameCount = startFrameCount;
            m_values = values;
        }

        public AutoPacket(int startFrameCount, ValueEventArgs value) : this(startFrameCount, new[] {value})
        {

        }

        public AutoPacket()
        {

        }

        [ProtoMember(1)]
        public int StartFrameCount
        {
            get { return m_startFrameCount; }
            private set { m_startFrameCount = value; }
        }


        public int EndFrameCount
        {
            // The end is inclusive: a packet starting at frame 100 with 3 values covers frames 100
            // to 102. An empty array gives the start minus one.
            get { return StartFrameCount + m_values.Length - 1; }
        }

        public IList<ValueEventArgs> Values
        {
            get { return m_values; }
        }

        public AutoPacket NextPacket
        {
            get { return m_nextPacket; }
            private set { m_nextPacket = value; }
        }

        public ValueEventArgs LastValue
        {
            get { return m_values[m_values.Length - 1]; }
        }

        public void SetNextPacket(AutoPacket nextPacket)
        {
            // A second call only raises an assertion and returns, so the first link stays in
            // place.
            if (NextPacket != null)
            {
                PriroraAssert.Assert(false, "AutoPacket.SetNextPacket called but packet already has a next.");
                return;
            }

            NextPacket = nextPacket;
        }

        public ValueEventArgs GetValue(int frameCount)
        {
            // For example, with start 100, frame 102 gives index 2. Frames before 100 or after
            // EndFrameCount give null rather than throwing.
            int index = frameCount - StartFrameCount;

            if (index < 0 || index >= m_values.Length)
                return null;
            else
                return m_values[index];
        }

        public AutoPacket Clone()
        {
            // We don't allow cloning the NextPacket reference because this should only ever be used for a single spanned packet.
            return new AutoPacket(StartFrameCount, m_values);
        }
    }
}
