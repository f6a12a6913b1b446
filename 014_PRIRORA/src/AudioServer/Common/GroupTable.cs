/*
 * Defines the front/rear pan control as a NodeProvider preset: default 0, range 0 to 1, shown as
 * FrontRear, driving PanParameter.FrontRear with Depth as the second parameter. Unlike the
 * bottom/top and left/right presets, it passes true as the final flag.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer.Common {
        /// <summary>
        /// Maps front/rear.
        /// </summary>
        internal class GroupTable : NodeProvider {
            private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

            public GroupTable(String name, AssignerRegularity regularity, int index, int subIndex, PanSection panSection)
                : base(name, regularity, index, subIndex, StandardLegends.PanFrontRearLegends, panSection,
                        defaultValue, 0, 1, DisplayAs.FrontRear, PanParameter.FrontRear, PanParameter.Depth, true) { }
        }
}
