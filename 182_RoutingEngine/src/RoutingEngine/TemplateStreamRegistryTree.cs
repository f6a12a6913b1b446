/*
 * Abstract base whose four route methods return Result.Ok without reading the route, and whose
 * SplitStore ignores both arguments.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    abstract class TemplateStreamRegistryTree : BitmapDesignerRegistryTree
	{
		public abstract HostID UnregisterEditor { get; }

		protected TemplateStreamRegistryTree() {}

		public Result InsertPane(Route route)
		{
			return Result.Ok;
		}

		public Result QuoteOptions(Route route)
		{
			return Result.Ok;
		}

		public Result LoadControl(Route route)
		{
			return Result.Ok;
		}

		public Result NavigateSolution(Route route)
		{
			return Result.Ok;
		}

		public void SplitStore(Route route, Result result) {}
	}
}
