/*
 * Holds codecs, exported through MEF as TypeCodec and tagged with the type they handle, that turn
 * AnalogueInputMode, bool, byte[] and float values into 32-bit words and back. Each Encode yields
 * the words for one value. Each Decode pulls words from an enumerator, sets output, and returns
 * how many words it consumed. The single-word codecs throw InvalidOperationException when no word
 * is left, while the byte-array codec reads up to maxWords words, one byte per word.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System;
using System.Linq;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(PRIRORA.WelveZo.AnalogueInputMode))]
    [Export(typeof(TypeCodec))]
    internal sealed class SolutionList : TypeCodec
    {
        #region TypeCodec implementation

        public SolutionList()
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Is disposed by caller")]
        public
            override
        System.Collections.Generic.IEnumerable<uint>
        Encode(object obj)
        {
            yield return (uint)(PRIRORA.WelveZo.AnalogueInputMode)obj;
        }

        public
            override
        uint
        Decode(System.Collections.Generic.IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                // BEWARE: attempt to access Current property is undefined
                throw new InvalidOperationException();
            }
            var value = words.Current;
            // Any word is accepted here, so a value that matches no named member still becomes an
            // AnalogueInputMode value.
            output = (PRIRORA.WelveZo.AnalogueInputMode)(int)value;
            return 1;
        }
        #endregion
    }

    [TypeAttribute(typeof(bool))]
    [Export(typeof(TypeCodec))]
    internal sealed class OutlineOptions : TypeCodec
    {
        #region TypeCodec implementation

        public OutlineOptions()
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Is disposed by caller")]
        public
            override
        System.Collections.Generic.IEnumerable<uint>
        Encode(object obj)
        {
            // The value is encoded as one word: true becomes 1 and false becomes 0.
            yield return (uint)((bool)obj ? 1 : 0);
        }

        public
            override
        uint
        Decode(System.Collections.Generic.IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                // BEWARE: attempt to access Current property is undefined
                throw new InvalidOperationException();
            }
            var value = words.Current;
            // Even when the word is neither 0 nor 1, one word counts as consumed and output
            // receives null rather than a bool.
            output = ToBoolean(value);
            return 1;
        }

        private static object ToBoolean(uint word)
        {
            switch (word)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    return null;
            }
        }
        #endregion
    }

    [TypeAttribute(typeof(byte[]))]
    [Export(typeof(TypeCodec))]
    internal sealed class DiskDictionary : TypeCodec
    {
        #region TypeCodec implementation

        public DiskDictionary()
        {
        }

        public
            override
        System.Collections.Generic.IEnumerable<uint>
        Encode(object obj)
        {
            // Each byte is widened into its own word, so a 3-byte array encodes as 3 words, and a
            // null or non-byte[] argument makes Select throw ArgumentNullException.
            return (obj as byte[]).Select((__r) => (uint)__r);
        }

        public
            override
        uint
        Decode(System.Collections.Generic.IEnumerator<uint> words, uint maxWords, out object output)
        {
            System.Collections.Generic.List<byte> m = new System.Collections.Generic.List<byte>();
            uint limit = 0;
            // The limit is checked before MoveNext, so no word beyond maxWords is pulled. For
            // example, maxWords 3 with 5 words available reads 3, and the loop ends earlier if the
            // words run out.
            while ((limit++ < maxWords) && (words.MoveNext()))
            {
                // Only the low 8 bits survive this cast, so the word 0x1FF becomes the byte 0xFF.
                m.Add((byte)words.Current);
            }
            output = m.ToArray();
            return (uint)(m.Count);
        }
        #endregion
    }

    [TypeAttribute(typeof(float))]
    [Export(typeof(TypeCodec))]
    internal sealed class DomainInvoker : TypeCodec
    {
        #region TypeCodec implementation

        public DomainInvoker()
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Is disposed by caller")]
        public
            override
        System.Collections.Generic.IEnumerable<uint>
        Encode(object obj)
        {
            // The float's bits are reinterpreted as a uint using the same machine byte order in
            // both calls, so 1.0f becomes 0x3F800000.
            byte[] bytes = BitConverter.GetBytes((float)obj);
            yield return BitConverter.ToUInt32(bytes, 0);
        }

        public
            override
        uint
        Decode(System.Collections.Generic.IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                // BEWARE: attempt to access Current property is undefined
                throw new InvalidOperationException();
            }
            var value = words.Current;
            // The encoding is reversed here: the word's bytes are read back as a float, which
            // restores the exact bit pattern.
            var bytes = BitConverter.GetBytes(value);
            output = BitConverter.ToSingle(bytes, 0);
            return 1;
        }
        #endregion
    }
}
