/*
 * Holds two immutable generic pairs that compare by value, plus the byte and word conversions the
 * protocol code relies on. DirectoryProvider reads 32-bit words from a byte enumerator with the
 * most significant byte first. IncreaseAction turns words back into bytes by reversing each
 * BitConverter result, so ClonePane reads back what it writes on a little-endian machine.
 */
using System.Diagnostics;
using System;
using System.Linq;
using System.Runtime;

namespace PRIRORA.WelveZo.Implementation
{
    #region ConditionContext

    /// <summary>
    /// Two instances are equal when both components match under the default equality comparers, so
    /// the pair can act as a composite dictionary key.
    /// </summary>
    internal sealed class ConditionContext<T1st, T2nd>
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1st deviceNameValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2nd deviceIdValue;

        #endregion Fields

        #region Public constructors

        [DebuggerHidden]
        public ConditionContext(T1st deviceName, T2nd deviceId)
        {
            this.deviceNameValue = deviceName;
            this.deviceIdValue = deviceId;
        }
        #endregion

        #region Public properties

        public T1st deviceName => deviceNameValue;

        public T2nd deviceId => deviceIdValue;

        #endregion Public properties

        #region Public members

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ConditionContext<T1st, T2nd> tupleOther = value as ConditionContext<T1st, T2nd>;
            return ((null != tupleOther)
                && System.Collections.Generic.EqualityComparer<T1st>.Default.Equals(deviceNameValue, tupleOther.deviceNameValue)
                && System.Collections.Generic.EqualityComparer<T2nd>.Default.Equals(deviceIdValue, tupleOther.deviceIdValue));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash is built as (seed * m + h1) * m + h2, so pairs with swapped components
            // usually hash differently.
            return ((unchecked(-129746364 * -1521134295)
                + System.Collections.Generic.EqualityComparer<T1st>.Default.GetHashCode(deviceNameValue)) * -1521134295)
                + System.Collections.Generic.EqualityComparer<T2nd>.Default.GetHashCode(deviceIdValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces are literal braces in the format string, so the result looks like
            // "{ deviceName = X, deviceId = Y }".
            return string.Format(null, "{{ {0} = {1}, {2} = {3} }}", "deviceName", deviceNameValue, "deviceId", deviceIdValue);
        }
        #endregion
    }

    #endregion

    #region ActivatorStream

    /// <summary>
    /// This has the same value-equality shape as ConditionContext, with the components exposed as
    /// id and wordStream.
    /// </summary>
    internal sealed class ActivatorStream<T1st, T2nd>
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1st idNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2nd wordStreamValue;

        #endregion Fields

        #region Public constructors

        [DebuggerHidden]
        public ActivatorStream(T1st idNumber, T2nd wordStream)
        {
            this.idNumber = idNumber;
            this.wordStreamValue = wordStream;
        }
        #endregion

        #region Public properties

        public T1st id => idNumber;

        public T2nd wordStream => wordStreamValue;

        #endregion Public properties

        #region Public members

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ActivatorStream<T1st, T2nd> tupleOther = value as ActivatorStream<T1st, T2nd>;
            return ((null != tupleOther)
                && System.Collections.Generic.EqualityComparer<T1st>.Default.Equals(idNumber, tupleOther.idNumber)
                && System.Collections.Generic.EqualityComparer<T2nd>.Default.Equals(wordStreamValue, tupleOther.wordStreamValue));
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(-2020876253 * -1521134295)
                + System.Collections.Generic.EqualityComparer<T1st>.Default.GetHashCode(idNumber)) * -1521134295)
                + System.Collections.Generic.EqualityComparer<T2nd>.Default.GetHashCode(wordStreamValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ {0} = {1}, {2} = {3} }}", "id", idNumber, "wordStream", wordStreamValue);
        }
        #endregion
    }

    #endregion

    #region DirectoryProvider

    internal static class DirectoryProvider
    {
        public const int categoryHeader = 4;

        /// <summary>
        /// Reads exactly four bytes and assembles them big-endian. For example, bytes 01 02 03 04
        /// yield 0x01020304. If the enumerator runs dry first, it throws ArgumentException, and any
        /// bytes already pulled stay consumed.
        /// </summary>
        public static uint ClonePane(this System.Collections.Generic.IEnumerator<byte> enumerator)
        {
            uint value = 0;
            const int end = sizeof(Int32);
            for (int i = 1; (i <= end); ++i)
            {
                if (!enumerator.MoveNext())
                {
                    throw new System.ArgumentException("Enumerator failed to yield sufficient bytes");
                }
                uint x = enumerator.Current;
                unchecked
                {
                    if (i != 0)
                    {
                        // The shift for the i-th byte is (4 - i) * 8, which gives 24, 16, 8 and
                        // then 0, so the last byte read lands in the lowest bits.
                        int bitCount = (end - i) * 8;
                        x <<= bitCount;
                    }
                }
                value |= x;
            }
            return value;
        }

        public static uint[] LoadActivity(this System.Collections.Generic.IEnumerator<byte> enumerator, uint count)
        {
            // Reads count words in order. A count of zero returns an empty array, and a short read
            // throws from ClonePane partway through the loop.
            uint[] words = new uint[(int)count];
            for (int i = 0; (i < count); ++i)
            {
                words[i] = enumerator.ClonePane();
            }
            return words;
        }

        public static System.Collections.Generic.IEnumerable<byte> IncreaseAction(this System.Collections.Generic.IEnumerable<uint> words)
        {
            // BitConverter emits bytes in machine order; reversing them gives
            // most-significant-first output on little-endian hardware, e.g. 0x01020304 becomes 01
            // 02 03 04.
            return words.Select<uint, byte[]>(BitConverter.GetBytes).SelectMany((bytes) => bytes.Reverse());
        }
    }

    #endregion
}
