using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Class sharing code between <see cref="ResourceDictionaryGroupAttribute"/> and <see cref="ActivatorInvokerGroupAttribute"/>.
	/// </summary>
	/// <remarks>
	/// Because <c>ActivatorInvokerGroupAttribute</c> and <c>ResourceDictionaryGroupAttribute</c> both need to work with requests
	/// from filters upstream of the Indirect Path (which are converted to polling opportunities
	/// for the Direct Path) as well as requests from the Direct Path itself, it is not
	/// possible to limit certain properties (e.g. <see cref="PRIRORA.SolraLor.Address"/>, OutFilter number)
	/// to always have more general classes (e.g. <c>StreamingNode</c>, <c>Stream</c>)
	/// as their types.  As none of the filters are yet constructed when the <c>Route</c>
	/// is constructed, it is impossible to give them a helper interface which
	/// abstracts away the difference between requests from above and below the
	/// <c>Route</c> until initialisation occurs.  This class attempts to work around
	/// this restriction.
	/// </remarks>
	internal abstract class StreamsConstructor
	{
		/// <summary>
		/// The state to use when the <see cref="PRIRORA.RoutingEngine.Path"/>
		/// has not yet been initialised, or when construction can't be
		/// completed for some reason.
		/// </summary>
		protected const Result UninitialisedState = Result.InvalidPath;

		private readonly IStreamingContext context;
		private readonly Path path;
		private Result state;
		private readonly StreamList streams = new StreamList();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="context">The <see cref="PRIRORA.RoutingEngine.Streaming.IStreamingContext"/> in which this instance operates.</param>
		/// <param name="path">The Indirect or Direct Path.</param>
		protected StreamsConstructor(IStreamingContext context, Path path)
		{
			this.context = context;
			this.path = path;
			State = UninitialisedState;
		}

		/// <summary>
		/// Gets the <see cref="PRIRORA.RoutingEngine.Streaming.IStreamingContext"/> in which this instance is operating.
		/// </summary>
		/// <value>
		/// The <see cref="PRIRORA.RoutingEngine.Streaming.IStreamingContext"/> in which this instance operating.
		/// </value>
		public IStreamingContext Context
		{
			get { return context; }
		}

		/// <summary>
		/// Gets or sets the state of this instance.
		/// </summary>
		/// <value>
		/// The state of this instance.
		/// </value>
		public Result State
		{
			get { return state; }
			protected set { state = value; }
		}

		/// <summary>
		/// Constructs the <see cref="StreamingNode"/>s and <see cref="Stream"/>s.
		/// </summary>
		/// <returns>
		/// <c>true</c> if construction succeeded; <c>false</c> otherwise.
		/// </returns>
		protected abstract bool ConstructStreams();

		/// <summary>
		/// The Indirect or Direct Path.
		/// </summary>
		protected ISpecifiesStreamedSignal TargetPath
		{
			get { return path; }
		}

		/// <summary>
		/// Gets the list of streams to use.
		/// </summary>
		/// <value>
		/// The list of streams.
		/// </value>
		protected StreamList Streams
		{
			get { return streams; }
		}

		/// <summary>
		/// Convenience function to find the <see cref="StreamingNode"/> for an
		/// endpoint.
		/// </summary>
		/// <param name="uniqueIdentifier">The unique identifier.</param>
		/// <returns>The <see cref="StreamingNode"/> identified by <paramref name="uniqueIdentifier"/>,
		/// or <c>null</c> if no such node exists.</returns>
		protected StreamingNode GetNode(HostID uniqueIdentifier)
		{
			return Context.Nodes.Get(uniqueIdentifier);
		}

		/// <summary>
		/// Convenience function to send out the particular <see cref="Stream"/>s/<see cref="StreamingNode"/>s
		/// known by the subclass instance.
		/// </summary>
		protected void FinishInit()
		{
			// A non-empty stream set already held by the Path takes priority; streams are only
			// built afresh, with usage counted, when the Path has none.
			if (!InitialiseFromPath())
				CompleteInit();
		}

		/// <summary>
		/// Initialises <see cref="Streams"/> from <see cref="TargetPath"/> if possible.
		/// Only sets <see cref="State"/> to <see cref="Result.Ok"/> if this function succeeds.
		/// </summary>
		/// <remarks>
		/// This function will fail unless the <see cref="TargetPath"/>
		/// holds a non-empty collection of streams already.
		/// </remarks>
		/// <returns>
		/// <c>true</c> if <see cref="Streams"/> has been initialised from <see cref="TargetPath"/>,
		/// <c>false</c> otherwise.
		/// </returns>
		private bool InitialiseFromPath()
		{
			// We are re-initialising from the Path.
			foreach (Stream stream in TargetPath.Streams.WhereNotNull()) {
				Streams.Append(stream);
			}

			// Null entries were skipped above, so a Path holding only nulls counts as empty here
			// and falls through to construction.
			if (!Streams.HasStreams) {
				Context.Trace.TraceEvent(TraceEventType.Information, 0,
					"FinishInit: didn't obtain any streams from the target Path.");
				return false;
			}

			// State becomes Ok here without incrementing usage, because these streams were counted
			// when they were first stored on the Path.
			State = Result.Ok;
			Context.Trace.TraceEvent(TraceEventType.Verbose, 0,
				"{0} FinishInit: successfully initialised from Path.", this);
			return true;
		}

		/// <summary>
		/// Contains the common operations of the derived classes for completing initialisation of
		/// <see cref="StreamingNode"/>s and <see cref="Stream"/>s.
		/// </summary>
		private void CompleteInit()
		{
			// 1.) Construct the StreamingNodes and Streams
			if (ConstructStreams()) {
				// 2.) Increment the usage of the Streams
				if (IncrementUsageOfStreams()) {
					// 3.) Make sure the Path has the Streams too
					if (path.ExitResourceAndAttachConnection(streams)) {
						// Runs only after the Path has stored the streams; a mismatch is traced as
						// an error but does not fail initialisation.
						CheckStreamLinks();
						Context.Trace.TraceEvent(TraceEventType.Verbose, 0,
							"{0} FinishInit: successfully configured and stored streams.", this);
						return;
					} else {
						// Reaching here means usage was already incremented for every stream, so
						// it must be decremented before the streams are cleared.
						Context.Trace.TraceEvent(TraceEventType.Warning, 0,
							"{0} FinishInit: failed storing streams.", this);
						// Roll back the Stream usage we incremented earlier
						DecrementUsageOfStreams();
					}
				} else {
					Context.Trace.TraceEvent(TraceEventType.Warning, 0,
						"{0} FinishInit: failed incrementing usage of streams.", this);
				}
			} else {
				Context.Trace.TraceEvent(TraceEventType.Warning, 0,
					"{0} FinishInit: failed configuring streams.", this);
			}
			// Every failure branch ends here, so the Path and the local list are both emptied and
			// no half-built set survives.
			ClearStreams();

			// The State might've already been changed to something
			// if one of the required endpoints isn't available.
			if (State == Result.Ok)
				State = Result.InvalidPath;
		}

		/// <summary>
		/// It is expected that this function is only called (for now) after the final state of
		/// this Server instance has been constructed but before the updated will be passed
		/// to the upstream/downstream streams/endpoints.
		/// </summary>
		private void CheckStreamLinks()
		{
			Stream[] streamsList = streams.ToArray();

			// Check that the origin stream and the following stream are linked to each other
			if (streamsList.Length == 3) {
				OriginStream originStream = (streamsList[0] as OriginStream);
				IStreamsIn throughStream = streamsList[1] as IStreamsIn;
				if (originStream != null && throughStream != null && originStream.StreamToFeed != null) {
					if (originStream.StreamToFeed != throughStream) {
						Context.Trace.TraceEvent(TraceEventType.Error, 0,
							"originStream.StreamToFeed ({0}) != throughStream ({1})", originStream.StreamToFeed, throughStream);
					}
					if (originStream != throughStream.FeedingStream) {
						Context.Trace.TraceEvent(TraceEventType.Error, 0,
							"originStream ({0}) != throughStream.FeedingStream ({1})", originStream, throughStream.FeedingStream);
					}
				}
			}
		}

		/// <summary>
		/// Releases the streams and returns this instance to its uninitialised state.
		/// </summary>
		public void Reset()
		{
			// Decrement the usage of the old streams
			DecrementUsageOfStreams();
			// Usage must be decremented before clearing, as clearing loses the streams needed to
			// find their nodes.
			ClearStreams();
			State = Result.InvalidPath;
		}

		/// <summary>
		/// Resets the streams held by the Path and clears <see cref="Streams"/>.
		/// </summary>
		private void ClearStreams()
		{
			path.FormatIconAndAttachConnection();
			Streams.Clear();
		}

		/// <summary>
		/// Increments the endpoint usage for each <see cref="Stream"/>/<see cref="StreamingNode"/> pair.
		/// </summary>
		/// <returns><c>true</c> if each endpoint is successfully incremented; <c>false</c> otherwise.</returns>
		private bool IncrementUsageOfStreams()
		{
			// Retrieve the list of Streams and Servers that were actually constructed.
			Result result = Result.Ok;
			// Records only nodes whose usage was actually incremented, so a rollback never
			// decrements a stream that was not counted.
			var incrementedServers = new System.Collections.Generic.Dictionary<Stream, StreamingNode>();
			Stream previousStream = null;
			foreach (Stream stream in Streams) {
				StreamingNode node = GetNode(stream.NodeID);
				if (node == null) {
					result = Result.UnknownNode;
					break;
				}

				// Each stream is resolved with its predecessor, null for the first, so the order
				// of Streams matters.
				result = node.ResolvePartition(stream, previousStream);
				if (result != Result.Ok) {
					Context.Trace.TraceEvent(TraceEventType.Warning, 0, "IncrementUsageOfStreams: failed at \"{0}\": {1}", Decorate(stream), result);
					break;
				}

				incrementedServers.Add(stream, node);
				previousStream = stream;
			}
			// On any failure, including an unknown node, the increments already made are undone
			// and nothing stays counted.
			if (result != Result.Ok) {
				foreach (System.Collections.Generic.KeyValuePair<Stream, StreamingNode> keyValuePair in incrementedServers) {
					keyValuePair.Value.ShowAssembly(keyValuePair.Key);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Decrements the endpoint usage.
		/// </summary>
		private void DecrementUsageOfStreams()
		{
			foreach (Stream stream in Streams) {
				StreamingNode node = GetNode(stream.NodeID);
				// A node that has vanished is skipped, so a reset still releases the streams whose
				// nodes remain.
				if (node == null)
					continue;

				Result result = node.ShowAssembly(stream);

				// The check avoids building the decorated string when verbose tracing is off.
				if (Context.Trace.Switch.ShouldTrace(TraceEventType.Verbose)) {
					Context.Trace.TraceEvent(TraceEventType.Verbose, 0, "DecrementUsageOfStreams: decremented \"{0}\": {1}",
						Decorate(stream), result);
				}
			}
		}

		/// <summary>
		/// Helper function</summary>
		/// <remarks>
		/// This just calls ToDecoratedString on provided instance, using the
		/// context's INetManager and <see cref="DecoratedStringFlags.ShowTypes"/>.
		/// </remarks>
		private string Decorate(INetDecoratable decoratable)
		{
			return decoratable.ToDecoratedString(Context.NetManager, DecoratedStringFlags.ShowTypes);
		}
	}
}
