using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Implementation.Streaming
{

    /// <summary>
    /// Converts 32-bit unsigned integers from/to sequences of 32-bit words.
    /// </summary>
    [Export(typeof(TypeCodec))]
    [TypeAttribute(typeof(uint), false)]
    internal sealed class UInt32Codec : TypeCodec
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public UInt32Codec()
        {
        }

        #endregion

        /// <inheritdoc cref="TypeCodec.Encode(object)"/>
        public override IEnumerable<uint> Encode(object obj)
        {
            // The unboxing cast needs a boxed uint or int; any other type throws
            // InvalidCastException. A negative int keeps its bits, so -1 encodes as 0xFFFFFFFF.
            yield return (obj is uint ? (uint)obj : (uint)(int)obj);
        }


        /// <inheritdoc cref="TypeCodec.Decode"/>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // maxWords is not checked; exactly one word is always consumed, and an exhausted
            // enumerator throws.
            if (!words.MoveNext())
            {
                throw (new InvalidOperationException());
            }
            uint value = words.Current;
            // The value is boxed as uint, so decoding does not give back an int that was passed
            // to Encode.
            output = value;
            return (1u);
        }
    }


    /// <summary>
    /// Converts void input to a single zero word and reads back that one word.
    /// </summary>
    [Export(typeof(TypeCodec))]
    [TypeAttribute(typeof(void), false)]
    internal sealed class VoidCodec : TypeCodec
    {

        #region Constructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public VoidCodec()
        {
        }

        #endregion

        /// <inheritdoc cref="TypeCodec.Encode(object)"/>
        public override IEnumerable<uint> Encode(object obj)
        {
            // Even a void value occupies one word on the wire.
            yield return 0u;
        }


        /// <inheritdoc cref="TypeCodec.Decode"/>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // The zero word written by Encode is read and reported; the output is a boxed int 0,
            // not null.
            words.MoveNext();
            output = 0;
            return (1u);
        }
    }
}
