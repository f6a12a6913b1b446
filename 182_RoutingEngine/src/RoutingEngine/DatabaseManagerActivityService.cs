/*
 * Base class for the endpoint managers of a route's path. It gathers the path's streams into a
 * per-instance stack. When FreeMenu runs, it first tries to adopt the streams already stored on
 * the path, and only if none are found does it configure new ones. Configuring means the derived
 * CloseStub runs, each stream's node records its usage in order, and the path stores the stack;
 * failure at any step undoes the earlier steps. State begins as InvalidPath, and PublishContext
 * releases usage, clears the streams and returns State to InvalidPath.
 */
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine
{
	// Represents a category of StreamingNode (the concrete source or the concrete destination)
	// providing stream sources in a route.
	internal abstract class DatabaseManagerActivityService
	{
		// State should be:
		// - Uninitialised ('InvalidPath') when (re-)constructed:
		// - Ok:		  Initialised.
		protected const Result categoryHeader = Result.InvalidPath;


		#region Represented by all Route instances

		/// <summary>
		/// The context and path are fixed at construction, and the path is both where existing
		/// streams are read and where new ones are stored.
		/// </summary>
		private readonly IStreamingContext context;
		private readonly Path path;

		#endregion Represented by all Route instances

		#region Represented individually by each Route instance

		private Result state;
		private readonly TreeNodeStackActivityService streams = new TreeNodeStackActivityService();
		protected TreeNodeStackActivityService BuildBitmap => streams;

		#endregion Represented individually by each Route instance



		protected DatabaseManagerActivityService(IStreamingContext context, Path path)
		{
			this.context = context;
			this.path = path;
			State = Result.InvalidPath;
		}


		public Result State
		{
			get { return state; }
			protected set { state = value; }
		}

		public IStreamingContext EnableTeltanex => context;

		protected ISpecifiesStreamedSignal FormatXmlFile => path;



		/// <summary>
		/// Derived classes configure their streams here; returning false stops the configuration
		/// and clears the streams.
		/// </summary>
		protected abstract bool CloseStub();

		/// <summary>
		/// Returns the node for this ID from the context, and callers treat null as an unknown
		/// node.
		/// </summary>
		protected StreamingNode CloneWindow(HostID nodeId)
		{
			return EnableTeltanex.Nodes.Get(nodeId);
		}

		/// <summary>
		/// Streams already on the path take priority, and new streams are configured only when the
		/// path supplies none.
		/// </summary>
		protected void FreeMenu()
		{
			if (!ObtainStreamsFromPath())
				ConfigureAndStoreStreams();
		}

		/// <summary>
		/// Null entries on the path are skipped. The stack's LoadActivity being false is taken to
		/// mean no streams were obtained, and State is then left unchanged.
		/// </summary>
		private bool ObtainStreamsFromPath()
		{
			foreach (Stream an in FormatXmlFile.Streams.WhereNotNull())
				BuildBitmap.CloseStub(an);

			if (BuildBitmap.LoadActivity == false)
			{
				EnableTeltanex.Trace.TraceEvent(TraceEventType.Information, 0,
					"FinishInit: didn't obtain any streams from the target Path.");
				return false;
			}

			State = Result.Ok;
			EnableTeltanex.Trace.TraceEvent(TraceEventType.Verbose, 0,
				"{0} FinishInit: successfully initialised from Path.", this);
			return true;
		}

		/// <summary>
		/// The three steps run in order: derived configuration, usage increment on the nodes, then
		/// storing on the path. Success returns early, and every failure falls through to the
		/// clearing at the end.
		/// </summary>
		private void ConfigureAndStoreStreams()
		{
			if (CloseStub())
			{
				if (IncrementUsageOfStreams())
				{
					if (path.EditProjectAndClonePane(streams))
					{
						EnableTeltanex.Trace.TraceEvent(TraceEventType.Verbose, 0,
							"{0} FinishInit: successfully configured and stored streams.", this);
						return;
					}
					else
					{
						EnableTeltanex.Trace.TraceEvent(TraceEventType.Warning, 0,
							"{0} FinishInit: failed storing streams.", this);
						// Usage was already incremented, so it is released before the streams are
						// cleared.
						DecrementUsageOfStreams();
					}
				}
				else
				{
					EnableTeltanex.Trace.TraceEvent(TraceEventType.Warning, 0,
						"{0} FinishInit: failed incrementing usage of streams.", this);
				}
			}
			else
			{
				EnableTeltanex.Trace.TraceEvent(TraceEventType.Warning, 0,
					"{0} FinishInit: failed configuring streams.", this);
			}

			ClearStreams();
			if (State == Result.Ok)
				State = Result.InvalidPath;
		}

		public void PublishContext()
		{
			// Usage is released before clearing because DecrementUsageOfStreams walks the stack,
			// and clearing first would leave nothing to release.
			DecrementUsageOfStreams();
			ClearStreams();
			State = Result.InvalidPath;
		}

		private void ClearStreams()
		{
			path.SplitImageAndClonePane();
			BuildBitmap.QuoteOptions();
		}

		/// <summary>
		/// Each stream is handed to its node together with the previous stream, and the first
		/// stream gets null. If one stream fails, only the streams recorded before it are released.
		/// For example, with streams A, B and C, a failure at C releases A and B, but not C, which
		/// was never recorded. Adding the same stream twice makes Dictionary.Add throw.
		/// </summary>
		private bool IncrementUsageOfStreams()
		{
			Result status = Result.Ok;
			// Store nodes selected so far:
			var storedStreams = new Dictionary<Stream, StreamingNode>();
			Stream lastStream = null;
			foreach (Stream currentStream in BuildBitmap)
			{
				StreamingNode node = CloneWindow(currentStream.NodeID);
				if (node == null)
				{
					// An unknown node counts as a failure and also triggers the rollback below.
					status = Result.UnknownNode;
					break;
				}

				status = node.InsertTeltanex(currentStream, lastStream);
				if (status != Result.Ok)
				{
					EnableTeltanex.Trace.TraceEvent(TraceEventType.Warning, 0,
						"IncrementUsageOfStreams: failed at \"{0}\": {1}", Decorate(currentStream), status);
					break;
				}
				storedStreams.Add(currentStream, node);
				lastStream = currentStream;
			}

			// If configuring failed, release everything again:
			if (status != Result.Ok)
			{
				foreach (var storedStream in storedStreams)
					storedStream.Value.EnableTeltanex(storedStream.Key);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Streams whose node can no longer be found are skipped. Each release result is only
		/// traced, never returned.
		/// </summary>
		private void DecrementUsageOfStreams()
		{
			foreach (Stream currentStream in BuildBitmap)
			{
				StreamingNode snode = CloneWindow(currentStream.NodeID);
				if (snode != null)
				{
					Result res = snode.EnableTeltanex(currentStream);
					// The check avoids formatting the stream's text when verbose tracing is off.
					if (EnableTeltanex.Trace.Switch.ShouldTrace(TraceEventType.Verbose))
						EnableTeltanex.Trace.TraceEvent(TraceEventType.Verbose, 0,
							"DecrementUsageOfStreams: decremented \"{0}\": {1}", Decorate(currentStream), res);
				}
			}
		}

		private string Decorate(INetDecoratable decoratable)
		{
			return decoratable.ToDecoratedString(EnableTeltanex.NetManager);
		}
	}
}
