/*
 * Defines the left/right pan control as a NodeProvider preset: default 0, range -1 to 1, shown as
 * PanLeftRight, driving PanParameter.LeftRight with Width as the second parameter and false as the
 * final flag.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer.Common {
        /// <summary>
        /// Maps left/right.
        /// </summary>
        internal class ControlSettings : NodeProvider {
            private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

            /// <summary>
            /// Only the identity and the pan section vary per instance; everything else is fixed
            /// here.
            /// </summary>
            public ControlSettings(String name, AssignerRegularity regularity, int index, int subIndex, PanSection panSection)
                : base(name, regularity, index, subIndex, StandardLegends.PanLeftRightLegends, panSection,
                        defaultValue, -1, 1, DisplayAs.PanLeftRight, PanParameter.LeftRight, PanParameter.Width, false) { }
        }
}
