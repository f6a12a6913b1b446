/*
 * Base class for setting up a chain of streams along a path and registering it with the streaming
 * nodes. CloneOutline first tries to reuse streams already held by the path, which sets State to
 * Ok. If there are none, the subclass fills the chain via AllocateBookmark, usage is incremented
 * on each stream's node in chain order, and the chain is stored on the path. A failure at any step
 * undoes the earlier ones and releases the streams. ReduceForm tears a chain down: it decrements
 * usage, releases the path's streams and resets State to InvalidPath.
 */
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using Streaming = PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
	#region ServerSetMethodTree Class

	internal abstract class ServerSetMethodTree
	{
		protected const Result outputCollection = Result.InvalidPath;
		private readonly Streaming.IStreamingContext _context;
		private readonly PRIRORA.RoutingEngine.Path _path;
		private readonly ConnectionLayoutMethodTree _streams = new ConnectionLayoutMethodTree();
		private Result _state;

		protected ServerSetMethodTree(Streaming.IStreamingContext context, PRIRORA.RoutingEngine.Path path)
		{
			_context = context;
			_path = path;
			State = Result.InvalidPath;
		}

		public Result State
		{
			get { return _state; }
			protected set { _state = value; }
		}

		public Streaming.IStreamingContext DisableDirectory
		{
			get { return _context; }
		}

		/// <summary>
		/// Subclass hook that fills CleanClient with the streams for this path. Returning false
		/// stops setup before any usage count is touched.
		/// </summary>
		protected abstract bool AllocateBookmark();

		protected Streaming.ISpecifiesStreamedSignal AllocateStore
		{
			get { return _path; }
		}

		protected ConnectionLayoutMethodTree CleanClient
		{
			get { return _streams; }
		}

		protected Streaming.StreamingNode ListStream(PRIRORA.SolraLor.HostID hostId)
		{
			return DisableDirectory.Nodes.Get(hostId);
		}

		protected void CloneOutline()
		{
			if ( !InitFromPath() )
				ConfigureAndStoreStreams();
		}

		private bool InitFromPath()
		{
			// Null streams are skipped, and a stream that does not chain onto the current tail is
			// silently left out. Later streams can still be appended if they fit the tail.
			foreach ( Streaming.Stream stream in AllocateStore.Streams.WhereNotNull() )
				CleanClient.SelectDockingPane(stream);

			if ( !CleanClient.RebuildServer )
			{
				DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
					"FinishInit: didn't obtain any streams from the target Path.");
				return false;
			}

			State = Result.Ok;
			DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
				"{0} FinishInit: successfully initialised from Path.", this);
			return true;
		}

		private void ConfigureAndStoreStreams()
		{
			if ( AllocateBookmark() )
			{
				if ( IncrementUsageOfStreams() )
				{
					// Stores the chain on the path. If this fails, the usage counts just taken are
					// given back before the streams are released.
					if ( _path.FormatPackageAndPublishLine(_streams) )
					{
						VerifyStreamLinks();
						DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
							"{0} FinishInit: successfully configured and stored streams.", this);
						return;
					}
					else
					{
						DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
							"{0} FinishInit: failed storing streams.", this);
						DecrementUsageOfStreams();
					}
				}
				else
					DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
						"{0} FinishInit: failed incrementing usage of streams.", this);
			}
			else
				DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
					"{0} FinishInit: failed configuring streams.", this);

			// Reached on every failure branch; clears both the path's streams and the local chain.
			ReleaseStreams();
			
			// The subclass may have set State to Ok during AllocateBookmark, and a failed setup
			// must not keep reporting success.
			if ( State == Result.Ok )
				State = Result.InvalidPath;
		}

		private void VerifyStreamLinks()
		{
			var streamArray = System.Linq.Enumerable.ToArray(_streams); 
			// Only a three-stream chain is checked: the first must be an OriginStream feeding the
			// second, and the second's FeedingStream must be the first. Mismatches are traced as
			// errors but leave State unchanged.
			if ( streamArray.Length == 3 )
			{
				if ( streamArray[0] is Streaming.OriginStream originStream
					&& streamArray[1] is Streaming.IStreamsIn throughStream
					&& originStream.StreamToFeed != null )
				{
					if ( !ReferenceEquals(originStream.StreamToFeed, throughStream) )
						DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
							"originStream.StreamToFeed ({0}) != throughStream ({1})", originStream.StreamToFeed, throughStream);
					if ( !ReferenceEquals(originStream, throughStream.FeedingStream) )
						DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
							"originStream ({0}) != throughStream.FeedingStream ({1})", originStream, throughStream.FeedingStream);
				}
			}
		}

		public void ReduceForm()
		{
			DecrementUsageOfStreams();
			ReleaseStreams();
			State = Result.InvalidPath;
		}

		private void ReleaseStreams()
		{
			_path.FindProjectAndPublishLine();
			_streams.AllocateBookmark();
		}

		private bool IncrementUsageOfStreams()
		{
			Result result = Result.Ok;
			Dictionary<Streaming.Stream, Streaming.StreamingNode> nodeMap = new Dictionary<Streaming.Stream, Streaming.StreamingNode>();

			Streaming.Stream prevStream = null;
			// Streams join in chain order, each passed together with its predecessor (null for the
			// first), so a node can link a stream to its upstream.
			foreach (Streaming.Stream stream in _streams)
			{
				Streaming.StreamingNode nodeStream = ListStream(stream.NodeID);
				// An unknown node ends the loop with Result.UnknownNode, which triggers the
				// rollback below.
				if ( nodeStream == null )
				{
					result = Result.UnknownNode;
					break;
				}

				result = nodeStream.JoinView(stream, prevStream);
				if ( result != Result.Ok )
				{
					DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
						"IncrementUsageOfStreams: failed at \"{0}\": {1}",Decorate(stream), result);
					break;
				}

				nodeMap.Add(stream, nodeStream);
				prevStream = stream;
			}

			if ( result != Result.Ok )
			{
				// roll back
				foreach ( KeyValuePair<Streaming.Stream, Streaming.StreamingNode> kv in nodeMap )
					kv.Value.DisableDirectory(kv.Key);
				return false;
			}

			return true;
		}

		private void DecrementUsageOfStreams()
		{
			// Streams whose node is no longer known are skipped without a trace.
			foreach ( Streaming.Stream stream in CleanClient )
			{
				Streaming.StreamingNode nodeStream = ListStream(stream.NodeID);
				if ( nodeStream != null )
				{
					var ret = nodeStream.DisableDirectory(stream);
					// Checking the switch first avoids building decorated strings when verbose
					// tracing is off.
					if ( DisableDirectory.Trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose) )
						DisableDirectory.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
							"DecrementUsageOfStreams: decremented \"{0}\": {1}", Decorate(stream), ret);
				}
			}
		}

		private string Decorate(PRIRORA.SolraLor.INetDecoratable item)
		{
			return item.ToDecoratedString(
				DisableDirectory.NetManager,
				PRIRORA.SolraLor.DecoratedStringFlags.ShowHostName
			);
		}
	}
	#endregion ServerSetMethodTree Class
}
