/*
 * Builds one condition object per routing path, choosing the kind by whether the path is internal,
 * and collects them as a batch.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

using Path = PRIRORA.RoutingEngine.Route.Path;

#pragma warning disable 0618

namespace PRIRORA.RoutingEngine
{
    internal static class ConfigLoaderConditionInfo
    {
        /// <summary>
        /// Stops at the first condition whose State is not Ok and returns that state, so conditions
        /// then holds only the earlier ones; because Select is lazy, later paths are never built.
        /// An empty paths sequence gives Ok and an empty list.
        /// </summary>
        public static Result ProcessPlugin(
            IStreamingContext context,
            IEnumerable<Path> paths,
            out List<BuilderInfoConditionInfo> conditions)
        {
            conditions = new List<BuilderInfoConditionInfo>();

            foreach (BuilderInfoConditionInfo condition in paths.Select(path => DisconnectNetwork(context, path)))
            {
                if (condition.State != Result.Ok) return condition.State;

                conditions.Add(condition);
            }

            return Result.Ok;
        }

        public static BuilderInfoConditionInfo DisconnectNetwork(
            IStreamingContext context,
            Path path,
            INominatesNodes[] nominators = null)
        {
            if (path.IsInternal)
            {
                return new ImageProviderConditionInfo(context, path);
            }
            else
            {
                return new ActivatorListConditionInfo(context, path);
            }
        }
    }
}
