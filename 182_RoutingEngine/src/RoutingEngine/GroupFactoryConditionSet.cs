/*
 * Abstract base for the stream-building condition sets. It keeps the streaming context and signal
 * specifier, which only its constructor and disposal set, and exposes a Result that derived
 * classes write after each operation. It also offers host-to-node lookup and the local host id
 * taken from the network manager.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine

{
	abstract class GroupFactoryConditionSet:
		DisposableObject
	{
		private IStreamingContext streamingContext;
		private ISpecifiesStreamedSignal signalSpecifier;

		#region Constructors

		protected GroupFactoryConditionSet(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier)
		{
			StreamingContext = streamingContext;
			SignalSpecifier = signalSpecifier;
		}
		#endregion

		#region Public Properties

		public Result Result { get; protected set; }
		#endregion

		#region Protected Properties

		protected IStreamingContext StreamingContext {
			get { return streamingContext; }
			private set { streamingContext = value; }
		}

		protected ISpecifiesStreamedSignal SignalSpecifier {
			get { return signalSpecifier; }
			private set { signalSpecifier = value; }
		}

		protected HostID CheckComponentAndPublishAssistant {
			get { return StreamingContext.NetManager.LocalId; }
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Returns whatever the node registry gives for the host; callers here treat null as an
		/// unknown node.
		/// </summary>
		protected StreamingNode LoadMenuItemAndPublishAssistant(HostID hostId)
		{
			return StreamingContext.Nodes.Get(hostId);
		}
		#endregion

		#region Dispose Support

		protected override void Dispose(Boolean canDisposeManagedResources)
		{
			try {
				if (canDisposeManagedResources) {
					StreamingContext = null;
					SignalSpecifier = null;
				}
			} finally {
				base.Dispose(canDisposeManagedResources);
			}
		}
		#endregion
	}
}
