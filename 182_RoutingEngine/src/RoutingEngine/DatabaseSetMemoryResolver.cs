/*
 * Sets up a chain of streams along a Path within a streaming context and records the outcome in
 * State, which starts as InvalidPath. JoinMemory first adopts the streams already on the path.
 * Only when the path yields no non-null stream does it configure a chain through the derived
 * ExtractComponent, ask each stream's node to take it on, and store the chain on the path. A
 * failing step undoes the node usage taken so far and empties both the path and the local list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	internal abstract class DatabaseSetMemoryResolver
	{
		protected const Result previousKeywords = Result.InvalidPath;
		private readonly IStreamingContext context;
		private readonly Path path;
		private Result state;

		protected DatabaseSetMemoryResolver(IStreamingContext context, Path path)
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

		public IStreamingContext DisableRegistry
		{
			get { return context; }
		}

		protected ISpecifiesStreamedSignal ViewPartition
		{
			get { return path; }
		}

		/// <summary>
		/// Ordered chain used by every step: it is filled by loading or by derived configuration,
		/// walked to increment and decrement node usage, and emptied by ClearStreams.
		/// </summary>
		private readonly DiskHelperMemoryResolver streams = new DiskHelperMemoryResolver();

		protected DiskHelperMemoryResolver FindCommand
		{
			get { return streams; }
		}

		protected abstract bool ExtractComponent();

		protected StreamingNode CheckAddin(HostID nodeId)
		{
			return context.Nodes.Get(nodeId);
		}

		protected void JoinMemory()
		{
			if(!InitialiseFromPath())
				ConfigureAndStoreStreams();
		}

		private bool InitialiseFromPath()
		{
			// The append result is ignored, so a stream that cannot follow the last accepted one
			// is skipped, and the next stream is checked against that same last stream.
			foreach(var stream in ViewPartition.Streams.WhereNotNull())
				FindCommand.CheckPath(stream);

			if(!FindCommand.LoadEditor)
			{
				context.Trace.TraceEvent(TraceEventType.Information, 0,
				                               "FinishInit: didn't obtain any streams from the target Path.");
				return false;
			}

			State = Result.Ok;
			context.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit: successfully initialised from Path.",
			                               this);
			return true;
		}

		private void ConfigureAndStoreStreams()
		{
			if(ExtractComponent())
			{
				if(IncrementUsageOfStreams())
				{
					if(path.EditAspectAndJoinDirectory(streams))
					{
						context.Trace.TraceEvent(TraceEventType.Verbose, 0,
						                               "{0} FinishInit: successfully configured and stored streams.",
						                               this);
						return;
					}
					context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed storing streams.", this);
					DecrementUsageOfStreams();
				}
				else
				{
					context.Trace.TraceEvent(TraceEventType.Warning, 0,
					                               "{0} FinishInit: failed incrementing usage of streams.", this);
				}
			}
			else
			{
				context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit: failed configuring streams.", this);
			}
			// Every failure branch reaches this point, and an Ok state is pulled back to
			// InvalidPath; the success branch returns early and leaves State as it was.
			ClearStreams();
			if(State == Result.Ok)
				State = Result.InvalidPath;
		}

		public void DisposeSelection()
		{
			// Decrementing must come before ClearStreams, because it walks the list that clearing
			// empties.
			DecrementUsageOfStreams();
			ClearStreams();
			State = Result.InvalidPath;
		}

		private void ClearStreams()
		{
			path.ResolveLineAndJoinDirectory();
			FindCommand.ExtractComponent();
		}

		private bool IncrementUsageOfStreams()
		{
			var r = Result.Ok;
			var dic = new Dictionary<Stream, StreamingNode>();
			Stream prev = null;
			foreach(var stream in FindCommand)
			{
				var svc = CheckAddin(stream.NodeID);
				if(svc == null)
				{
					r = Result.UnknownNode;
					break;
				}
				// Each node receives the previous stream in the chain, or null for the first. On
				// failure only the streams already collected in dic are released, not the one that
				// failed: with three streams failing at the second, just the first is released.
				r = svc.RebuildControl(stream, prev);
				if(r != Result.Ok)
				{
					context.Trace.TraceEvent(TraceEventType.Warning, 0, "IncrementUsageOfStreams: failed at \"{0}\": {1}",
					                               Decorate(stream), r);
					break;
				}
				dic.Add(stream, svc);
				prev = stream;
			}

			if(r != Result.Ok)
			{
				foreach(var kvp in dic)
					kvp.Value.DisableRegistry(kvp.Key);
				return false;
			}
			return true;
		}

		private void DecrementUsageOfStreams()
		{
			foreach(var stream in FindCommand)
			{
				var svc = CheckAddin(stream.NodeID);
				if(svc != null)
				{
					var r = svc.DisableRegistry(stream);
					// Release results are only traced, and streams whose node is no longer found
					// are skipped; the level check avoids formatting decorated strings when
					// verbose tracing is off.
					if(context.Trace.Switch.ShouldTrace(TraceEventType.Verbose))
						context.Trace.TraceEvent(TraceEventType.Verbose, 0, "DecrementUsageOfStreams: decremented \"{0}\": {1}",
						                               Decorate(stream), r);
				}
			}
		}

		private string Decorate(INetDecoratable item)
		{
			return item.ToDecoratedString(context.NetManager, DecoratedStringFlags.IdAndComponent);
		}
	}
}
