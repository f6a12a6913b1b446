using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using System.Collections.Generic;

namespace AudioServer
{
    class GroupList : DisableableAssignerFunction
    {
        /// <summary>
        /// One shared instance stands in for "no paths", both at construction and whenever
        /// DeployLine is given null.
        /// </summary>
        static readonly PathListValueEventArgs emptyPathList = new PathListValueEventArgs();
        /// <summary>
        /// Assigner that only shows the paths assigned to a talkback group; input to it is ignored.
        /// </summary>
        public GroupList(string name, AssignerRegularity regularity, int regular, int functionId)
            : base(name,
                   regularity,
                   regular,
                   functionId,
                  DisplayAs.DisplayAsPathList,
                  emptyPathList,
                  InputValidity.InputValid,
                  OutputValidity.OutputValid,
                  DisplayUnits.DisplayUnitsUnknown,
                  LedColourType.Green)
        {
            AddLegends(new string[] { "Path", "Assigned Paths", "TB Group " + regular + " Assigned Paths" });
        }

        /// <summary>
        /// Perform the task associated with this assigner.  Input is ignored
        /// by this assigner.
        /// </summary>
        /// <param name="e">Input value</param>
        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Send the list of assigned paths to the displays.
        /// For this assigner there is no assignable function.
        /// </summary>
        /// <param name="paths">List of assigned paths, or null for an empty list</param>
        public void DeployLine(PathListValueEventArgs paths = null)
        {
            SendToDisplays(paths ?? emptyPathList);
        }
    }
}
