/*
 * Builds a node whose streams are fixed at construction: the factory passes the given streams to
 * AddStream and ignores each Result, so a stream for another node is not registered.
 * StreamIsStatic counts every valid stream as static, so the base class never removes one when its
 * usage reaches zero.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine.Streams {

	public class StaticStreamingNode: StreamingNode {

		private StaticStreamingNode(Host host, IStreamConfigurator stateChanger, params Stream[] streams) : base(host, stateChanger) {
			foreach(var s in streams)
				AddStream(s);
		}

		protected override bool StreamIsStatic(Stream stream) =>
			ValidateStream(stream);

		[Export]
		[PartCreationPolicy(CreationPolicy.Shared)]
		public sealed class Factory {
			private readonly IStreamConfigurator stateChanger;

			[ImportingConstructor]
			private Factory(IStreamConfigurator stateChanger) => 
                this.stateChanger = stateChanger;

			public StaticStreamingNode BuildNode(Host hostDomain, params Stream[] streams) =>
				new StaticStreamingNode(hostDomain, stateChanger, streams);
		}
	}
}
