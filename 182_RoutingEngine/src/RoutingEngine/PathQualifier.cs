using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Provides functionality to inquire the state of a route in a step by step manner.
	/// </summary>
	/// <remarks>
	/// This class is not thread safe.
	/// </remarks>
	internal abstract class PathQualifier
	{
		/// <summary>
		/// Keeps state while we're still checking, we changed to ok when all checks are complete.
		/// </summary>
		protected const Result InitialState = Result.InvalidPath;

		/// <summary>
		/// Keeps a pointer to context.
		/// </summary>
		private readonly IStreamingContext context;

		/// <summary>
		/// Keeps a pointer to the route we are qualifying.
		/// </summary>
		private readonly Path path;

		/// <summary>
		/// Keeps the state of the qualification.
		/// </summary>
		private Result state;

		/// <summary>
		/// Configures the streams of the path.
		/// </summary>
		/// <returns>Whether the streams were configured.</returns>
		protected abstract bool ConfigureStreams();

		/// <summary>
		/// Keeps an ordered collection of the streams used by the path.
		/// </summary>
		private readonly StreamSet streams = new StreamSet();

		/// <summary>
		/// Keeps a pointer to context.
		/// </summary>
		public IStreamingContext Context
		{
			get
			{
				return context;
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="PathQualifier"/> class.
		/// </summary>
		/// <param name="context">Keeps a pointer to context.</param>
		/// <param name="path">The route we are qualifying.</param>
		protected PathQualifier(IStreamingContext context, Path path)
		{
			this.context = context;
			this.path = path;
			State = Result.InvalidPath;
		}

		/// <summary>
		/// Gets or sets the state of the qualification.
		/// </summary>
		public Result State
		{
			get
			{
				return state;
			}
			protected set
			{
				state = value;
			}
		}

		/// <summary>
		/// Gets the path as a streamed signal specification.
		/// </summary>
		protected ISpecifiesStreamedSignal StreamedSignal
		{
			get
			{
				return path;
			}
		}

		/// <summary>
		/// Gets the stored streams.
		/// </summary>
		protected StreamSet Streams
		{
			get
			{
				return streams;
			}
		}

		/// <summary>
		/// Gets the node at target address.
		/// </summary>
		/// <param name="hostId">The address of the node to retrieve.</param>
		/// <returns>The specified node.</returns>
		protected StreamingNode GetNode(HostID hostId)
		{
			return this.Context.Nodes.Get(hostId);
		}

		/// <summary>
		/// Completes initialisation, from the streams the path already holds if there are any,
		/// otherwise by configuring and storing new streams.
		/// </summary>
		protected void FinishInit()
		{
			// Reusing streams already stored in the path avoids configuring them and counting
			// their usage a second time.
			if (!TryInitialiseFromPath())
			{
				ConfigureAndStoreStreams();
			}
		}

		/// <summary>
		/// Tries to initialise from the streams the path already holds.
		/// </summary>
		/// <returns>Whether any streams were obtained from the path.</returns>
		private bool TryInitialiseFromPath()
		{
			// Null entries are skipped. Streams that break the chain are dropped silently by
			// TryAdd, so only a valid prefix of the path's streams survives.
			foreach (Stream v in this.StreamedSignal.Streams.WhereNotNull())
			{
				Streams.TryAdd(v);
			}
			if (!Streams.HasStreams)
			{
				this.Context.Trace.TraceEvent(TraceEventType.Information, 0, "FinishInit: didn't obtain any streams from the target Path.");
				return false;
			}
			// The state becomes Ok only when at least one stream was taken from the path. Usage
			// counts are not incremented on this branch.
			State = Result.Ok;
			this.Context.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit: successfully initialised from Path.", new object[] { this });
			return true;
		}

		/// <summary>
		/// Try configuring streams, then try incrementing usage and storing streams.
		/// </summary>
		private void ConfigureAndStoreStreams()
		{
			// Each step runs only if the one before it succeeded. A failure at the storing step
			// undoes the usage increment before the common reset below.
			if (ConfigureStreams())
			{
				if (IncrementUsageOfStreams())
				{
					if (path.ViewDomainAndPublishAssistant(this.Streams))
					{
						VerifyBackLinks();
						this.Context.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit: successfully configured and stored streams.", new object[] { this });
						return;
					}
					this.Context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed storing streams.", new object[] { this });
					// This undoes the increment done just above, so the node usage counts return
					// to where they were before this attempt.
					DecrementUsageOfStreams();
				}
				else
				{
					this.Context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed incrementing usage of streams.", new object[] { this });
				}
			}
			else
			{
				this.Context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed configuring streams.", new object[] { this });
			}
			// Every failure path reaches this point: the path's streams and the local set are
			// cleared, and an Ok state is put back to InvalidPath. Any other failure state that
			// ConfigureStreams set is kept.
			Reset();
			if (State == Result.Ok)
			{
				State = Result.InvalidPath;
			}
		}

		/// <summary>
		/// Checks the back link pointers from origin stream to through stream.
		/// </summary>
		/// <remarks>
		/// The check is only made when <see cref="PathQualifier.Streams"/> contains three
		/// streams. Mismatches are traced as errors.
		/// </remarks>
		private void VerifyBackLinks()
		{
			Stream[] array = this.Streams.ToArray();
			// The check runs only for the three-stream chain of origin, through and target.
			// Mismatches are traced but do not change the state.
			if (array.Length == 3)
			{
				OriginStream originStream = (array[0] as OriginStream);
				IStreamsIn inStream = (array[1] as IStreamsIn);
				// A null StreamToFeed skips the check, so an origin that is not yet linked is not
				// reported as an error.
				if (originStream != null && inStream != null && originStream.StreamToFeed != null)
				{
					if (originStream.StreamToFeed != inStream)
					{
						this.Context.Trace.TraceEvent(TraceEventType.Error, 0, "originStream.StreamToFeed ({0}) != throughStream ({1})", new object[] { originStream.StreamToFeed, inStream });
					}
					if (originStream != inStream.FeedingStream)
					{
						this.Context.Trace.TraceEvent(TraceEventType.Error, 0, "originStream ({0}) != throughStream.FeedingStream ({1})", new object[] { originStream, inStream.FeedingStream });
					}
				}
			}
		}

		/// <summary>
		/// Releases the streams used by the route and returns to the invalid state.
		/// </summary>
		public void Release()
		{
			// The decrement must come before Reset, because Reset clears the set that the
			// decrement walks.
			DecrementUsageOfStreams();
			Reset();
			State = Result.InvalidPath;
		}

		/// <summary>
		/// Clears the streams stored in the path and in this instance.
		/// </summary>
		/// <remarks>
		/// This method is not thread safe.
		/// </remarks>
		private void Reset()
		{
			this.path.SaveResourceAndPublishAssistant();
			Streams.Clear();
		}

		/// <summary>
		/// Increase usage of nodes along Path.
		/// </summary>
		/// <returns>whether target was successful.</returns>
		private bool IncrementUsageOfStreams()
		{
			Result result = Result.Ok;
			Dictionary<Stream, StreamingNode> dictionary = new Dictionary<Stream, StreamingNode>();
			Stream inStream = null;
			foreach (Stream stream in this.Streams)
			{
				StreamingNode streamingNode = this.GetNode(stream.NodeID);
				if (streamingNode == null)
				{
					// A node that cannot be resolved stops the walk with UnknownNode, and that
					// failure is not traced here.
					result = Result.UnknownNode;
					break;
				}
				// Each stream is formatted with the stream before it as input. The first stream
				// gets null as its input.
				result = streamingNode.FormatVector(stream, inStream);
				if (result != Result.Ok)
				{
					this.Context.Trace.TraceEvent(TraceEventType.Warning, 0, "IncrementUsageOfStreams: failed at \"{0}\": {1}", new object[] { GetDecoratedName(stream), result });
					break;
				}
				// Only the streams that succeeded are recorded, so the rollback below releases
				// exactly those and leaves the failing stream alone.
				dictionary.Add(stream, streamingNode);
				inStream = stream;
			}
			if (result != Result.Ok)
			{
				// On failure the partial increments are rolled back, so a failed attempt leaves no
				// usage behind on any node.
				foreach (KeyValuePair<Stream, StreamingNode> item in dictionary)
				{
					item.Value.SearchProject(item.Key);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Decrease usage of nodes along Path.
		/// </summary>
		private void DecrementUsageOfStreams()
		{
			foreach (Stream stream in this.Streams)
			{
				StreamingNode streamingNode = this.GetNode(stream.NodeID);
				// Streams whose node can no longer be resolved are skipped, so their usage is
				// never decremented here.
				if (streamingNode != null)
				{
					Result result = streamingNode.SearchProject(stream);
					// This check avoids building the decorated names when verbose tracing is off.
					if (this.Context.Trace.Switch.ShouldTrace(TraceEventType.Verbose))
					{
						this.Context.Trace.TraceEvent(TraceEventType.Verbose, 0, "DecrementUsageOfStreams: decremented \"{0}\": {1}", new object[] { GetDecoratedName(stream), result });
					}
				}
			}
		}

		/// <summary>
		/// Gets the decorated name of the provided <see cref="T:PRIRORA.SolraLor.INetDecoratable" />,
		/// using the NetManager of the context.
		/// </summary>
		/// <param name="entity">The entity to be named.</param>
		/// <returns>The decorated name of the entity.</returns>
		private string GetDecoratedName(INetDecoratable entity)
		{
			return entity.ToDecoratedString(this.Context.NetManager, DecoratedStringFlags.Name);
		}
	}
}
