/*
 * Abstract codec base whose encoding yields no words, whatever object is passed.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections;
    using System.Collections.Generic;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;

    #region Auto-generated code

    #pragma warning disable 0414 // unused field

    internal abstract
    class XmlFileSite : TypeCodec
    {
        /// <summary>
        /// Protected, so only derived codecs can construct it.
        /// </summary>
        protected XmlFileSite()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            // Returns an empty sequence even for null input; obj is never inspected.
            yield break;
        }

    }

    #pragma warning restore 0414 // unused field

    #endregion
}
