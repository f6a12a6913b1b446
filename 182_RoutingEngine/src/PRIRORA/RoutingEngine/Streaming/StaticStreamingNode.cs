using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using static PRIRORA.UtilsLib.PriroraAssert;

namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// A <see cref="StreamingNode"/> used for node with static stream configurations.
    /// </summary>
    public class StaticStreamingNode : StreamingNode
    {
        /// <summary>
        /// Static nodes get all of their streams at construction, and no null stream is allowed.
        /// </summary>
        private StaticStreamingNode(Host hostDomain, StreamStateConfigurer stubs, params Stream[] streams) : base(hostDomain, stubs)
        {
            Assert(streams != null && streams.ForAll(stream => stream != null));

            foreach (var stream in streams)
                AddStream(stream);
        }


        /// <summary>
        /// Factory class used to instantiate new instances of <see cref="StaticStreamingNode"/>s.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class Factory
        {
            /// <summary>
            /// Shared MEF part, so every node built by this factory uses the same stub dictionary.
            /// </summary>
            private readonly StreamStateConfigurer _stubDictionary;
            [ImportingConstructor]
            private Factory(StreamStateConfigurer stubDictionary)
            {
                _stubDictionary = stubDictionary;
            }

            /// <summary>
            /// Constructs a new instance of <see cref="StaticStreamingNode"/>.
            /// </summary>
            /// <param name="hostDomain">The <see cref="Domain"/> of the <see cref="Machine"/> with which this instance
            /// is aligned. Should include the host and all child domains.</param>
            /// <param name="streams"><see cref="Stream"/>s used by the 
            /// instance of <see cref="StaticStreamingNode"/>.</param>
            /// <returns>A new <see cref="StaticStreamingNode"/>.</returns>
            public StaticStreamingNode BuildNode(Host hostDomain, params Stream[] streams)
            {
                // Streams may be empty but not null; null entries are caught by the constructor's
                // assert.
                Assert(hostDomain != null, "hostDomain != null");
                Assert(streams != null, "streams != null");
                return new StaticStreamingNode(hostDomain, _stubDictionary, streams);
            }
        }

        /// <summary>
        /// Every stream that passes ValidateStream counts as static on this node.
        /// </summary>
        protected override bool StreamIsStatic(Stream stream)
        {
            return ValidateStream(stream);
        }
    }
}
