/*
 * Supplies the destination-side results for an OutlineTableMethodTree: unknown and under-permitted
 * destinations map to destination result codes, and the queue check goes to
 * MemoryDictionaryMethodTree.PublishLine.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine {
	internal class DatabaseAttributeMethodTree : OutlineTableMethodTree {

		public DatabaseAttributeMethodTree(IRoutingContext outputCollection, HostID childWrapper) : base(outputCollection, childWrapper) { }
		
		protected override Result CleanStubAndPublishLine => Result.UnknownDestination;
		protected override Result EnablePluginAndPublishLine => Result.InsufficientDestinationPermission;

		protected override Result CheckQueueAndPublishLine(Domain outputCollection, ClientValidator childWrapper) {
			// Passes the validator's permission and the count of routes involving the target, cast
			// to uint, along with NavigateComponentAndPublishLine.
			return MemoryDictionaryMethodTree.PublishLine(
				NavigateComponentAndPublishLine, outputCollection, childWrapper.Permission, (uint)childWrapper.RoutesInvolvingTarget.Length
			);
		}
	}
}
