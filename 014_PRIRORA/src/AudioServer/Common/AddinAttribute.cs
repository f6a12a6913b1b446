/*
 * Defines the bottom/top pan control as a NodeProvider preset: default 0, range 0 to 1, shown as
 * BottomTop, driving PanParameter.BottomTop with Height as the second parameter and false as the
 * final flag.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer.Common {
        /// <summary>
        /// Maps bottom/top.
        /// </summary>
        internal class AddinAttribute : NodeProvider {
            /// <summary>
            /// Static, so one default object is shared by every bottom/top control.
            /// </summary>
            private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

            public AddinAttribute(String name, AssignerRegularity regularity, int index, int subIndex, PanSection panSection)
                : base(name, regularity, index, subIndex, StandardLegends.PanBottomTopLegends, panSection, defaultValue, 0, 1,
                        DisplayAs.BottomTop, PanParameter.BottomTop, PanParameter.Height, false) { }
        }
}
