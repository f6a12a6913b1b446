/*
 * Registers streams on a node whose non-static streams are dropped once unused, while streams
 * added through AddStaticStreams stay registered. The node hands its AddStream method to a
 * ProcessingQueue built by the imported factory. It keeps a locked set of static streams that
 * StreamIsStatic consults, and the base class uses that answer when a stream's usage falls to
 * zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib.Collections;

namespace PRIRORA.RoutingEngine.Streams {

	public sealed class DynamicStreamingNode: StreamingNode {
		private readonly HashSet<Stream> staticStreamSet = new HashSet<Stream>();
        private readonly ProcessingQueue publishQueue;

		private DynamicStreamingNode(Host host, Dependencies dependencies) : base(host, dependencies.StateChanger) {
			publishQueue = dependencies.StreamBuilderFactory.Create(this, AddStream);
		}

        internal ProcessingQueue PublishQueue => publishQueue;

		protected override bool StreamIsStatic(Stream stream) {
			lock(staticStreamSet)
				return staticStreamSet.Contains(stream);
		}

		/// <summary>
		/// Each stream goes through AddStream, and only those returning Result.Ok join the static
		/// set; holding the lock across both steps makes StreamIsStatic wait until a newly added
		/// stream is also marked static.
		/// </summary>
		public Dictionary<Stream, Result> AddStaticStreams(params Stream[] staticStreams) {
			lock(staticStreamSet) {
				var streamResults = staticStreams.ToDictionary(s => s, AddStream);

				staticStreamSet.AddRange(streamResults.Where(r => r.Value == Result.Ok)
				                                   .Select(r => r.Key));
				return streamResults;
			}
		}

		internal Result RemoveUnusedStream(Stream stream) {
			if(!ValidateStream(stream))
				return Result.InvalidStream;

			if(stream.UsageCount != 0)
				return Result.StreamInUse;

			if(!StreamIsStatic(stream))
				return RemoveStream(stream);

			return Result.Ok;
		}

		[Export]
		[PartCreationPolicy(CreationPolicy.Shared)]
		public sealed class Factory {
			private readonly Dependencies dependencies;

			[ImportingConstructor]
			private Factory(Dependencies dependencies) => 
                this.dependencies = dependencies;

			public DynamicStreamingNode BuildNode(Host hostDomain) =>
				new DynamicStreamingNode(hostDomain, dependencies);
		}

		[PartCreationPolicy(CreationPolicy.Shared)]
		[Export]
		private sealed class Dependencies {
			[Import]
			public IStreamConfigurator StateChanger { get; private set; }

			[Import]
			public ProcessingQueue.Factory StreamBuilderFactory { get; private set; }
		}
	}
}
