/*
 * Defines the base for codecs that turn values into sequences of 32-bit words and read them back.
 */
namespace PRIRORA.WelveZo.Implementation.Streaming
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using PRIRORA.WelveZo;
    using PRIRORA.UtilsLib;

    public abstract class TypeCodec
    {
        public abstract IEnumerable<uint> Encode(object obj);

        /// <summary>
        /// The type comes from the concrete class's TypeAttribute; a subclass with neither the
        /// attribute nor an override throws here.
        /// </summary>
        public virtual Type EncodedType
        {
            get
            {
                var typeAttribute = this.GetAttribute<TypeAttribute>(false);
                if (typeAttribute == null)
                {
                    throw new Exception("Annotate with " + typeof(TypeAttribute) + " or override");
                }
                return typeAttribute.Type;
            }
        }

        /// <summary>
        /// The base version reads nothing and returns null after asserting the reader exists.
        /// </summary>
        public virtual object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(reader != null);
            return null;
        }
    }
}
