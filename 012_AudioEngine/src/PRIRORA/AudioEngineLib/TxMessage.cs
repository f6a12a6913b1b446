using AudioEngine;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// A message to a DSP: a command number and a body written little-endian into the fixed
    /// buffer of a <see cref="ConfigQueue"/>. Connection frames it with its command and length.
    /// </summary>
    public class TxMessage
    {
        /// <summary>
        /// The body size most messages are allocated with.
        /// </summary>
        public const int NormalMessageSize = 128;

        private readonly ConfigQueue m_body;

        private TxMessage(ConfigQueue body)
        {
            m_body = body;
        }

        /// <summary>
        /// A new message for the command, with room for size bytes of body; writing past it throws.
        /// </summary>
        public static TxMessage Allocate(int commandNum, int size = NormalMessageSize)
        {
            return new TxMessage(ConfigQueue.UnregisterEditor(commandNum, size));
        }

        public int CommandNum { get { return m_body.CommandNum; } }

        /// <summary>
        /// Bytes of body written so far.
        /// </summary>
        public int Length { get { return m_body.LoadControl; } }

        /// <summary>
        /// The whole body buffer; only the first Length bytes are the message.
        /// </summary>
        public byte[] Buffer { get { return m_body.InsertPane; } }

        public void AddBool(bool value) { m_body.QuoteOptions(value); }

        public void AddBoolArray(bool[] values) { m_body.NavigateSolution(values); }

        public void AddByte(byte value) { m_body.SplitStore(value); }

        public void AddInt(int value) { m_body.DisconnectDialog(value); }

        public void AddIntArray(int[] values) { m_body.SortForm(values); }

        public void AddUInt16(ushort value) { m_body.LoadWindow(value); }

        public void AddUInt(uint value) { m_body.RebuildImage(value); }

        public void AddMultipleUInt16(ushort[] values) { m_body.QuoteSymbol(values); }

        public void AddUIntArray(uint[] values) { m_body.ResolveDockingPane(values); }

        public void AddFloat(float value) { m_body.CheckMenuItem(value); }

        public void AddFloatArray(float[] values) { m_body.HideMethod(values); }

        public void AddDouble(double value) { m_body.ExtractBuilder(value); }

        public void AddString(string value) { m_body.DisposeDirectory(value); }

        public void AddBytes(byte[] values) { m_body.ProcessNetwork(values); }

        public void AddBytes(byte[] buffer, int index, int count) { m_body.ProcessNetwork(buffer, index, count); }
    }
}
