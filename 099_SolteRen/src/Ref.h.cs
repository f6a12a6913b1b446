/*
 * Small types the wrapper shares. Lock holds a Monitor lock from construction until it is
 * disposed. Encoding wraps a raw 16-bit Dante encoding and reads values up to 64 as PCM bit
 * depths. Format pairs a sample rate with an Encoding, and Version holds major, minor and bug-fix
 * numbers that can be packed into one integer.
 */
using System;

namespace SolteRen
{
    internal class Lock : IDisposable
    {
        /// <summary>
        /// The monitor is entered here and exited only by Dispose, and there is no finalizer. The
        /// instance must therefore be disposed on the thread that created it, as in a using block,
        /// or the lock stays held.
        /// </summary>
        public Lock(Object @object)
        {
            m_object = @object;
            System.Threading.Monitor.Enter(m_object);
        }

        void Unlock()
        {
            System.Threading.Monitor.Exit(m_object);
        }

        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
                Unlock();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Object m_object;
    }

    /// <summary>
    /// Value type that represents a Dante encoding.
    /// </summary>
    /// <remarks>This exists rather than System.Encoding, because we want to run the managed wrapper under mono in future, and
    /// this provides the opportunity to include miror managed wrappers of the equivalent globalised API calls</remarks>
    public struct Encoding
    {
        ushort m_value;

        public static readonly Encoding None = new Encoding(0);
        public static readonly Encoding Pcm8 = new Encoding(8);
        public static readonly Encoding Pcm16 = new Encoding(16);
        public static readonly Encoding Pcm24 = new Encoding(24);
        public static readonly Encoding Pcm32 = new Encoding(32);
        public static readonly Encoding Pcm64 = new Encoding(64);

        public Encoding(ushort danteEncoding)
        {
            m_value = danteEncoding;
        }

        public Boolean IsPcm { get { return PcmBitDepth != 0; } }
        /// <summary>
        /// Raw values 1 to 64 count as a PCM bit depth. Raw 0 and anything above 64 report a depth
        /// of 0 and so are not PCM.
        /// </summary>
        public ushort PcmBitDepth { get { return (ushort)(m_value <= 64 ? m_value : 0); } }
        /// <summary>
        /// Rounds the bit depth up to whole bytes: 24 gives (24 + 7) &gt;&gt; 3 = 3, and 12 gives
        /// 2.
        /// </summary>
        public ushort PcmWidthInBytes { get { return (ushort)((PcmBitDepth + 7) >> 3); } }

        public UInt16 Raw { get { return m_value; } }

        public override string ToString()
        {
            System.Text.StringBuilder namebuilder = new System.Text.StringBuilder();

            // Raw 24 prints "PCM24", while raw 0 or 100 prints "raw0" or "raw100".
            if (IsPcm)
                namebuilder.Append("PCM").Append(PcmBitDepth);
            else
                namebuilder.Append("raw").Append(m_value);

            return namebuilder.ToString();
        }
    }

    /// <summary>
    /// Represents a audio sample rate and encoding together
    /// </summary>
    public partial class Format : IEquatable<Format>
    {
        private uint m_sampleRate;
        private Encoding m_encoding;

        public Format(uint sampleRate, Encoding encoding)
        {
            m_sampleRate = sampleRate;
            m_encoding = encoding;
        }

        /// <summary>
        /// Gets teh sample rate of the format (in Hz, presumably)
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "just port some interfaces")]
        public uint GetSampleRate() { return m_sampleRate; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "just port some interfaces")]
        public SolteRen.Encoding GetEncoding() { return m_encoding; }

        /// <summary>
        /// Valid only when both the sample rate and the raw encoding are non-zero.
        /// </summary>
        public bool IsValid { get { bool result = m_sampleRate != 0U && m_encoding.Raw != 0U; GC.KeepAlive(this); return result; } }
    }

    public struct Version
    {
        public Version(byte major, byte minor, ushort bugFix)
        {
            Major = major;
            Minor = minor;
            BugFix = bugFix;
        }

        internal Version(dante_version version)
            : this(version.major, version.minor, version.bugfix)
        {
        }

        public static readonly Version Null = new Version(0, 0, 0);

        public uint Packed
        {
            // Major takes the top byte, minor the next byte and bug fix the low 16 bits, so packed
            // values sort like the versions: 4.2.7 packs to 0x04020007.
            get { return (uint)(Major << 24 | Minor << 16 | BugFix); }
        }

        public byte Major;
        public byte Minor;
        public ushort BugFix;

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, BugFix);
        }
    }
}
