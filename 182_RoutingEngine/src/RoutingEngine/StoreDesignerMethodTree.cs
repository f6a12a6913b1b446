/*
 * Chooses the concrete stream-chain builder for a path: internal paths get a
 * StubContextMethodTree, and all other paths a DomainStackMethodTree.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using Streaming = PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
	#region StoreDesignerMethodTree Class

	internal static class StoreDesignerMethodTree
	{
		public static Result PublishLine(Streaming.IStreamingContext context, PRIRORA.RoutingEngine.Path path, out ServerSetMethodTree tree)
		{
			PriroraAssert.Assert(context != null);
			PriroraAssert.Assert(path != null);

			// The out tree is set even when the returned Result is not Ok, so callers get the
			// builder either way. The nodes argument is not used by the overload called here.
			tree = PublishLine(context, path, null);

			if ( tree.State != Result.Ok )
				return tree.State;
			return Result.Ok;
		}

		public static ServerSetMethodTree PublishLine(Streaming.IStreamingContext context, PRIRORA.RoutingEngine.Path path, INominatesNodes[] nodes = null)
		{
			PriroraAssert.Assert(context != null);
			PriroraAssert.Assert(path != null);

			if ( path.IsInternal )
				return new StubContextMethodTree(context, path);

			return new DomainStackMethodTree(context, path);
		}
	}

	#endregion StoreDesignerMethodTree Class
}
