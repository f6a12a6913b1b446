/*
 * Resolves or creates the through stream that carries an origin stream across a junction host,
 * where one connection ends and the next begins. DetachFormAndPublishAssistant checks the junction
 * and destination hosts through the base class node lookup. It first reuses a through stream
 * already allocated for the same origin stream and outgoing connection, and only then asks the
 * dynamic junction node to add one. Each outcome is written to the inherited Result, so a null
 * return is explained by it.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine

{
	class ActivatorListConditionSet:
		GroupFactoryConditionSet
	{
		/// <summary>
		/// Source of the origin stream whose transmit slot number a new through stream reuses;
		/// cleared on dispose.
		/// </summary>
		private ResourceSetConditionSet resourceSet;

		#region Constructors

		public ActivatorListConditionSet(IStreamingContext streamingContext,
		                                 ISpecifiesStreamedSignal signalSpecifier,
		                                 ResourceSetConditionSet resourceSet)
			: base(streamingContext, signalSpecifier)
		{
			PriroraAssert.Assert(streamingContext != null);
			PriroraAssert.Assert(signalSpecifier != null);
			PriroraAssert.Assert(resourceSet != null);
			this.resourceSet = resourceSet;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Looks up the node of the host that both connections share. The incoming connection must
		/// end where the outgoing one starts, or an ArgumentException is thrown; returns null if
		/// that host has no node.
		/// </summary>
		private StreamingNode GetJunctionNode(Connection incoming, Connection outgoing)
		{
			PriroraAssert.Assert(incoming != null);
			PriroraAssert.Assert(outgoing != null);

			HostID hostId = incoming.ToTerminal.HostID;
			if (hostId != outgoing.FromTerminal.HostID) {
				throw new ArgumentException("Invalid combination of connections");
			}

			return LoadMenuItemAndPublishAssistant(hostId);
		}
		#endregion

		#region Public Methods

		public ThroughStream DetachFormAndPublishAssistant(Connection incoming, Connection outgoing)
		{
			PriroraAssert.Assert(incoming != null);
			PriroraAssert.Assert(outgoing != null);

			StreamingNode junctionNode = GetJunctionNode(incoming, outgoing);

			if (junctionNode == null) {
				Result = Result.UnknownNode;
				return null;
			}

			StreamingNode destinationNode = LoadMenuItemAndPublishAssistant(outgoing.ToTerminal.HostID);
			if (destinationNode == null) {
				Result = Result.UnknownNode;
				return null;
			}

			if (destinationNode is StaticStreamingNode) {
				Result = Result.NotSupported;
				return null;
			}

			var dynamicNode = junctionNode as DynamicStreamingNode;
			if (dynamicNode == null) {
				Result = Result.NoStream;
				return null;
			}

			var originStream = resourceSet.AttachDialog as OriginStream;
			PriroraAssert.Assert(originStream != null);

			short slotNumber = originStream.Tx.SlotNumber;
			// Reuse comes first so that a repeated request does not allocate a second stream.
			ThroughStream throughStream = junctionNode.ThroughStreams.FirstAllocated(originStream, outgoing);
			if (throughStream == null) {
				throughStream = dynamicNode.IncreaseConnection(incoming, slotNumber, outgoing, originStream, SignalSpecifier);
			}

			if (throughStream == null) {
				Result = Result.InsufficientResources;
			} else {
				Result = Result.Ok;
			}

			return throughStream;
		}
		#endregion

		#region Dispose Support

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try {
				if (canDisposeManagedResources) {
					resourceSet = null;
				}
			} finally {
				base.Dispose(canDisposeManagedResources);
			}
		}
		#endregion
	}
}
