using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Implements a legal level monitoring override switch
    /// </summary>
    internal class FunctionStream : BoolGenericFunction
    {
        private static readonly FormattedLegendCache _lineFormattedLegendCaches = new FormattedLegendCache(new[] { "{0}", "Sum {0}" });

        private readonly PluginTree _pluginTree;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionStream"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assignee id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="pluginTree">The studio monitor.</param>
        public FunctionStream(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, PluginTree pluginTree)
            : base(BoolValueEventArgs.False, false)
        {
            _pluginTree = pluginTree;
            // The legend number is one-based: component 0 shows as "1" and "Sum 1".
            int legend = componentId + 1;
            SetFunctions(new SwitchGenericAssignerFunction(fullName, regularity, functionAssignerId, componentId, _lineFormattedLegendCaches.GetLegends(legend), this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Only the plugin tree is driven; the switch state is not passed along here.
            _pluginTree.FreePartition();
        }
    }
}
