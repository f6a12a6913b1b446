/*
 * Defines the depth pan control as a ServerList preset: range 0 to 100, shown as Depth, driving
 * PanParameter.Depth with FrontRear as the second parameter. The default is 100 under either
 * choice. A TeltanexResolver built around XyPanner.LimitDepth is passed to the base together with
 * useAlternateDefault.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace AudioServer.Common {
        /// <summary>
        /// Maps depth.
        /// </summary>
        internal class SymbolFactory : ServerList {
            private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);
            private static readonly RealValueEventArgs alternateDefaultValue = new RealValueEventArgs(100);

            /// <summary>
            /// Mirrors the height control, using depth legends and the depth limit in place of the
            /// height ones.
            /// </summary>
            public SymbolFactory(String name, AssignerRegularity regularity, int index, int subIndex, PanSection panSection,
                                  Boolean useAlternateDefault = false)
                : base(name, regularity, index, subIndex, StandardLegends.PanDepthLegends, panSection,
                        useAlternateDefault ? alternateDefaultValue : defaultValue, 0, 100, DisplayAs.Depth, PanParameter.Depth, PanParameter.FrontRear,
                        new TeltanexResolver(XyPanner.LimitDepth), useAlternateDefault) { }
        }
}
