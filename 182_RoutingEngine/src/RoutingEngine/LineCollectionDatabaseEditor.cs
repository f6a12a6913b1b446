namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary> Route holder initialiser. </summary>
    internal static class LineCollectionDatabaseEditor
    {
        /// <summary> Set this Route holder's export path. </summary>
        /// <param name="facility">Facility for the Route holder.</param>
        /// <param name="path">Path to initialise Route holder from.</param>
        /// <param name="routeHolder">[out] The route holder.</param>
        /// <returns> Result of the initialisation. </returns>
        public static Result RegisterTreeNode(IStreamingContext facility, Path path, out ToolbarOptionsDatabaseEditor routeHolder)
        {
            PriroraAssert.Assert(facility != null);
            PriroraAssert.Assert(path != null);

            // This call always builds a holder, so the out parameter is never left null.
            routeHolder = RegisterTreeNode(facility, path, null);

            // Equivalent to returning the holder's State.
            return routeHolder.State != Result.Ok ? routeHolder.State : Result.Ok;
        }

        /// <summary> Set this Route Builder's export path. </summary>
        /// <param name="facility">Facility for the Route holder.</param>
        /// <param name="path">Path to initialise Route holder from.</param>
        /// <param name="nodes">The nominating nodes.</param>
        /// <returns> The route holder for the path. </returns>
        public static ToolbarOptionsDatabaseEditor RegisterTreeNode(IStreamingContext facility, Path path, INominatesNodes[] nodes = null)
        {
            PriroraAssert.Assert(facility != null);
            PriroraAssert.Assert(path != null);

            // Internal paths get one holder type and all other paths another; the nodes argument
            // is not used.
            if (path.IsInternal)
            {
                return new ActionSettingsDatabaseEditor(facility, path);
            }

            return new PluginStackDatabaseEditor(facility, path);
        }
    }
}
