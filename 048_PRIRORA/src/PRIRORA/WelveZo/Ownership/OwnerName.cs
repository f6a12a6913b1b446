/*
 * Stores an owner name as exactly 32 bytes of US-ASCII (code page 20127), with the encoder and
 * decoder set to throw on any character or byte outside ASCII. Strings are checked, encoded and
 * padded with zero bytes to 32; byte arrays are checked for length and decodability and then
 * copied. Equality and hashing use all 32 bytes. ToString decodes them and stops at the first zero
 * byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Ownership
{
    [Annotations.VersionOneFeature]
    public sealed class OwnerName : IEquatable<OwnerName>
    {
        public const ushort LengthInBytes = 32;
        private const int AsciiCodePage = 20127;
        private static readonly Encoding TextEncoding = Encoding.GetEncoding(AsciiCodePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
        private readonly byte[] mAsciiBytes;

        public static readonly OwnerName None = new OwnerName();

        /// <summary>
        /// True only for a non-null array of exactly 32 bytes that decodes as ASCII; any byte of
        /// 0x80 or above makes the decoder throw, which gives false.
        /// </summary>
        public static bool BytesDefineValidName(byte[] bytes)
        {
            const int ok = 32;

            if (bytes == null || bytes.Length != ok)
                return false;

            try
            {
                TextEncoding.GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                return false;
            }

            return true;
        }

        public OwnerName(byte[] asciiBytes)
        {
            PriroraAssert.Assert(asciiBytes != null);
            PriroraAssert.Assert(BytesDefineValidName(asciiBytes));

            // Copies the array so that later changes by the caller cannot alter the name;
            // AsciiBytes copies again on each read.
            mAsciiBytes = (byte[]) asciiBytes.Clone();
        }

        public OwnerName(String name)
            : this(ToPaddedBytes(name))
        {
            // ToPaddedBytes runs before this body and already throws ArgumentException on an
            // invalid string, so this assert only sees strings that passed.
            PriroraAssert.Assert(StringDefinesValidName(name));
        }

        public static bool StringDefinesValidName(String str)
        {
            if (String.IsNullOrEmpty(str) || String.IsNullOrWhiteSpace(str))
            {
                return false;
            }

            try
            {
                // Counts the encoded bytes: a name of up to 32 ASCII characters passes, while a
                // 33-character name or one containing a non-ASCII character such as é fails.
                return (TextEncoding.GetByteCount(str.ToCharArray()) <= LengthInBytes);
            }
            catch (EncoderFallbackException)
            {
                return false;
            }

        }


        private static byte[] ToPaddedBytes(string name)
        {
            PriroraAssert.Assert(name != null);

            if (!StringDefinesValidName(name))
            {
                throw new ArgumentException("Provided string can not be represented as an owner name", "str");
            }

            var charBytes = TextEncoding.GetBytes(name);

            // For "Desk A" the 6 encoded bytes are followed by 26 zero bytes, giving 32.
            return charBytes.Concat(Padding(charBytes)).ToArray();
        }

        private OwnerName()
            : this(new byte[LengthInBytes])
        {
        }

        private static IEnumerable<byte> Padding(byte[] name)
        {
            PriroraAssert.Assert(name != null);
            PriroraAssert.Assert(name.Length <= LengthInBytes);

            var b = LengthInBytes - name.Length;

            return Enumerable.Repeat((byte) 0, b);
        }

        public byte[] AsciiBytes
        {
            get { return (byte[]) mAsciiBytes.Clone(); }
        }

        private string Text
        {
            get
            {
                var charStr = TextEncoding.GetString(mAsciiBytes).TakeWhile(c => c != '\0');
                return new string(charStr.ToArray());
            }
        }

        public bool Equals(OwnerName other)
        {
            if (other == null)
            {
                return false;
            }

            // No == operator is defined for this class, so this is a reference check.
            if (this == other)
            {
                return true;
            }

            return mAsciiBytes.SequenceEqual(other.mAsciiBytes);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OwnerName);
        }

        public override int GetHashCode()
        {
            return mAsciiBytes.Aggregate(0, (hash, b) => hash * 397 ^ b.GetHashCode());
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
