using System.Collections.Generic;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Implements a read only position assigner
    /// </summary>
    internal class ConditionInfo : AssignerFunction
    {
        private static readonly DoubleListValueEventArgs _doubleListValueEventArgs = new DoubleListValueEventArgs();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionInfo"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assigner id.</param>
        /// <param name="componentId">The mix engine index.</param>
        public ConditionInfo(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId)
            : base(fullName, regularity, functionAssignerId, componentId, DisplayAs.DisplayAsDoubleList, _doubleListValueEventArgs, InputValidity.InputInvalid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        /// <summary>
        /// The function is read only, so input from the surface is ignored.
        /// </summary>
        protected override void Input(ValueEventArgs valueEventArgs)
        {
        }

        /// <summary>
        /// Subscribes the mix engine position.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        public void RebuildXmlFile(FormatComponent searchResult)
        {
            // Missing results and components that are not console components both clear the
            // display to the shared empty list instead of sending a stale position.
            if (searchResult == null || searchResult.ComponentType != FormatComponentType.Xyz)
            {
                SendToDisplays(_doubleListValueEventArgs);
                return;
            }
            // The position is sent as X, Y, Z in that order.
            SendToDisplays(new DoubleListValueEventArgs(new List<double>() { searchResult.XPos, searchResult.YPos, searchResult.ZPos }));
        }
    }
}
