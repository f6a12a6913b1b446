/*
 * Builds one resolver per path: an IconListMemoryResolver for internal paths and a
 * PathMemoryResolver otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
	internal static class SolutionManagerMemoryResolver
	{
		public static Result ProcessIcon(IStreamingContext context, IEnumerable<Path> paths,
		                            out List<DatabaseSetMemoryResolver> resolvers)
		{
			resolvers = new List<DatabaseSetMemoryResolver>();
			// Select is lazy, so building stops at the first resolver whose State is not Ok. That
			// state is returned, the failing resolver is not added, and later paths are never
			// built.
			foreach(var resolver in paths.Select(path => JoinDirectory(context, path, null)))
			{
				if(resolver.State != Result.Ok)
					return resolver.State;
				resolvers.Add(resolver);
			}
			return Result.Ok;
		}

		public static DatabaseSetMemoryResolver JoinDirectory(IStreamingContext context, Path path,
		                                               INominatesNodes[] nominators = null)
		{
			if(path.IsInternal)
				return new IconListMemoryResolver(context, path);

			return new PathMemoryResolver(context, path);
		}
	}
}
