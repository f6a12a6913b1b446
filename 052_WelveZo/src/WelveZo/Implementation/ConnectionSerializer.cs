namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;

    using PRIRORA.UtilsLib;
    static internal class ConnectionSerializer {
        /// <summary>
        /// A parameter length takes a single word.
        /// </summary>
        public const ushort handlerCount = 1;
        public static IEnumerable<uint> ClearServer(uint length)
        {
            yield return length;
        }

        /// <summary>
        /// Decodes a parameter length from the collection.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <returns>
        /// The <see cref="uint"/>.
        /// </returns>
        public static uint AttachConnection(IEnumerator<uint> source)
            => source.Take(ConnectionSerializer.handlerCount)[0];
    }
}
