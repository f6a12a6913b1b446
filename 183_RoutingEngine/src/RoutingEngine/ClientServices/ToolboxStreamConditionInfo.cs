using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// A processor that ignores every batch and has no trace source.
    /// </summary>
    internal abstract class ToolboxStreamConditionInfo : PackageOptionsConditionInfo
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ToolboxStreamConditionInfo"/> class.
        /// </summary>
        protected ToolboxStreamConditionInfo() : base(null)
        { }

        public override void ReplaceContextAndDisconnectNetwork(IEnumerable<object> updates, QuerySession session)
        { }
    }
}
