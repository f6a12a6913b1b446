using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Route;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Test helper class for getting stuff out of the (root) routing context
	/// </summary>
	abstract class StreamResolver : EphemeralObject
	{
		/// <summary>
		/// Base for the out, through and in resolvers; each resolve call reports its outcome
		/// through Result as well as its return value.
		/// </summary>
		protected StreamResolver(IRoutingContext routingContext, Path path)
		{
			StreamingContext = routingContext;
			Path = path;
		}

		/// <summary>
		/// Results from the last action
		/// </summary>
		public Result Result { get; protected set; }

		protected IRoutingContext StreamingContext { get; private set; }

		/// <summary>
		/// The path we're working with
		/// </summary>
		protected Path Path { get; private set; }

		protected HostID LocalID => StreamingContext.NetManager.LocalID;

		protected StreamingNode GetStreamingNode(HostID hostID)
		{
			// we allow streams to be routable based on either of the signals applied to them
			// so we need to get the pool of all streams that match the specified node
			return StreamingContext.StreamManager.AllocateTemplate.Get(hostID);
		}

		/// <summary>
		/// Only the managed references are dropped; base disposal runs even if clearing them
		/// throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					StreamingContext = null;
					Path = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
