/*
 * Reads the sample rate and encodings from a native formats pointer held in a struct. Copies of
 * the struct share the same pointer, and every member calls the native getter on each access.
 */
using System.Text;

namespace SolteRen
{
    public struct FormatSet
    {
        unsafe dante_formats* m_id;

        internal unsafe FormatSet(dante_formats* id)
        {
            m_id = id;
        }

        public unsafe uint SampleRate
        {
            get { return Module1.dante_formats_get_samplerate(m_id); }
        }

        public unsafe Encoding NativePcmEncoding
        {
            get { return new Encoding(Module1.dante_formats_get_native_pcm(m_id)); }
        }

        public unsafe ushort NumNonPcmEncodings
        {
            get { return Module1.dante_formats_num_non_pcm_encodings(m_id); }
        }

        public unsafe Encoding GetNonPcmEncoding(int index)
        {
            // The unchecked cast keeps the bit pattern, so index -1 reaches the native call as
            // 4294967295.
            return new Encoding(Module1.dante_formats_non_pcm_encoding_at_index(m_id, unchecked((uint)index)));
        }

        public unsafe Encoding GetPreferredEncoding(FormatSet other)
        {
            // Passes both native pointers, this set first, to the native preferred-encoding call.
            return new Encoding(Module1.dante_formats_get_preferred_encoding(m_id, other.m_id));
        }

        public override unsafe string ToString()
        {
            var builder = new StringBuilder();
            Encoding encoding = new Encoding(Module1.dante_formats_get_native_pcm(m_id));
            var val = Module1.dante_formats_get_samplerate(m_id);
            // Produces the rate, then "Hz ", then the native PCM encoding, e.g. "48000Hz "
            // followed by the encoding text.
            return builder.Append(val)
                .Append("Hz ")
                .Append(encoding)
                .ToString();
        }
    }
}
