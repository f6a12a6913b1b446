using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Constructs instances of <see cref="T:RoutingEngine.PathQualifier" />.
	/// </summary>
	internal static class PathQualifierFactory
	{
		/// <summary>
		/// Creates an instance of <see cref="RoutingEngine.PathQualifier"/> using 
		/// the provided context and path.
		/// </summary>
		/// <param name="context">Use this context to resolve all streaming nodes, if needed.</param>
		/// <param name="path">The Path on which to operate.</param>
		/// <param name="qualifier">The created <see cref="T:RoutingEngine.PathQualifier" />.</param>
		/// <returns>
		/// The state of the created qualifier.
		/// </returns>
		public static Result Create(IStreamingContext context, Path path, out PathQualifier qualifier)
		{
			PriroraAssert.Assert(context != null);
			PriroraAssert.Assert(path != null);

			qualifier = Create(context, path);
			// The qualifier is returned through the out parameter even when it fails, so the
			// caller receives it together with its failure state.
			if (qualifier.State != Result.Ok)
			{
				return qualifier.State;
			}
			return Result.Ok;
		}

		/// <summary>
		/// Creates an instance of <see cref="T:RoutingEngine.PathQualifier" /> using the
		/// provided context and path.
		/// </summary>
		/// <param name="context">Use this context to resolve all streaming nodes, if needed.</param>
		/// <param name="path">The route on which to operate.</param>
		/// <param name="nodeNominators">Not used.</param>
		/// <returns>An instance of <see cref="T:RoutingEngine.PathQualifier" />.</returns>
		public static PathQualifier Create(IStreamingContext context, Path path, INominatesNodes[] nodeNominators = null)
		{
			PriroraAssert.Assert(context != null);
			PriroraAssert.Assert(path != null);

			// Construct a qualifier suitable for external or internal routes.
			if (path.IsInternal)
			{
				return new MemoryServiceConditionSet(context, path);
			}
			return new NodeDictionaryConditionSet(context, path);
		}
	}
}
