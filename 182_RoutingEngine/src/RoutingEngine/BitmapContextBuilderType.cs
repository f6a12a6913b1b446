namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.RoutingEngine;

    /// <summary>
    /// Factory for creating servers for stream segments.
    /// </summary>
    /// <remarks>Implements a factory pattern.</remarks>
    internal static class BitmapContextBuilderType
    {
        /// <summary>
        /// Splits the specified route in to segments and creates builders for each of them.
        /// </summary>
        /// <param name="context">Current view of the network.</param>
        /// <param name="segments">Route segments to split.</param>
        /// <param name="builders">Builders created so far; holds every builder if all succeeded.</param>
        /// <returns>The state of the first failing builder, or <see cref="Result.Ok"/>.</returns>
        public static Result SplitReference(IRoutingContext context, IEnumerable<Route.Path> segments, out List<PageTypeBuilderType> builders)
        {
            // Create builders for either proxied or local segments.
            builders = new List<PageTypeBuilderType>();
            // Select is lazy, so builders after the first failure are never constructed and
            // reserve nothing.
            foreach (var e in segments.Select(segment => ClearCommand(context, segment)))
            {
                if (e.State != Result.Ok)
                {
                    // Returns at the first failure; later segments are not built.
                    return e.State;
                }

                builders.Add(e);
            }

            return Result.Ok;
        }

        /// <summary>
        /// Creates a <see cref="PageTypeBuilderType"/> server based on the specified <paramref name="segment"/>.
        /// </summary>
        /// <param name="context">Network view object.</param>
        /// <param name="segment">Segment to validate.</param>
        /// <returns>Returns a <see cref="PageTypeBuilderType"/> instance for the segment.</returns>
        public static PageTypeBuilderType ClearCommand(IRoutingContext context, Route.Path segment)
        {
            // Internal segments are served locally; every other segment goes through a proxy
            // builder.
            return segment.IsInternal
                       ? new XmlFileLayoutBuilderType(context, segment)
                       : new ActivatorContextBuilderType(context, segment) as PageTypeBuilderType;
        }
    }
}
