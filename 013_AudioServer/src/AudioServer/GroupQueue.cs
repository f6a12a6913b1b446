using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;
using PRIRORA.AssignerGroups;

namespace AudioServer
{
    /// <summary>
    /// Assigner function that shows the Production Automation paths
    /// on the displays.
    /// </summary>
    class GroupQueue : AssignerFunction
    {
        /// <summary>
        /// One shared empty list is reused whenever there are no paths, avoiding an allocation on
        /// each update.
        /// </summary>
        private static readonly PathListValueEventArgs EmptyPaths = new PathListValueEventArgs();

        private static readonly string[] Legends = new string[] { "PA", "ProdAuto Control" };

        public GroupQueue(string name, AssignerRegularity regularity, int index)
            : base(name, regularity, index, 0, DisplayAs.MasterFader,
                  EmptyPaths, InputValidity.Valid, OutputValidity.False, DisplayUnits.Boolean, LedColourType.Green, true)
        {
            AddLegends(Legends);
        }

        /// <summary>
        /// Input is ignored.
        /// </summary>
        /// <param name="value">Value pushed to this function</param>
        protected override void Input(ValueEventArgs value)
        { }

        /// <summary>
        /// An empty array shows the shared empty list; paths must not be null.
        /// </summary>
        public void SearchProcess(RegularAndRegularity[] paths)
        {
            PathListValueEventArgs pathList;

            // Push the updated paths to the displays
            if (paths.Length != 0)
            {
                pathList = new PathListValueEventArgs(paths.Select(path => new PathListValueEventArgs.PathId(path.Regularity, path.Regular)));
            }
            else
            {
                pathList = EmptyPaths;
            }

            SendToDisplays(pathList);
        }
    }
}
