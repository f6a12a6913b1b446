/*
 * Supplies the source-side results for an OutlineTableMethodTree, mapping unknown and
 * under-permitted sources to source result codes, with a queue check that ends in Ok.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine {
	internal class PartitionSettingsMethodTree : OutlineTableMethodTree {

		public PartitionSettingsMethodTree(IRoutingContext outputCollection, HostID childWrapper) : base(outputCollection, childWrapper) { }

		protected override Result CleanStubAndPublishLine => Result.UnknownSource;
		protected override Result EnablePluginAndPublishLine => Result.InsufficientSourcePermission;

		protected override Result CheckQueueAndPublishLine(Domain outputCollection, ClientValidator childWrapper) {
			if (childWrapper.RoutesInvolvingTarget.Length != 0) {
				childWrapper.Result.HasBitFlag(ValidationCodes.Exclusive);
			}
			// Ok is returned whether or not any routes involve the target.
			return Result.Ok;
		}
	}
}
