using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.SettingsViewer;
using System;

namespace GraphicsAssigner
{
    /// <summary>
    /// Defines panel ids for the Toolbars
    /// </summary>
    public class ToolbarSerializerRegistryTree : NetworkInfoRegistryTree
    {
        public ToolbarSerializerRegistryTree(bool enable = true)
        : base(enable)
        {
        }

        /// <summary>
        /// Array which allows us to create toolbars for different
        /// families.Pan, Tilt, Black Point, Zoom, Look angle,
        /// Stereo Quick Fix, User Keys
        /// </summary>
        private static readonly AssignerRegularity[] toolbarRegularities =
                    {
                AssignerRegularity.Position,
                AssignerRegularity.Zoom,
                AssignerRegularity.BlackPoint,
                AssignerRegularity.Look,
                 AssignerRegularity.QuickFix,
                         AssignerRegularity.SoftKey
            };

        /// <summary>
        /// Non-broadcast families get an empty array, not null, so no toolbars are created for
        /// them.
        /// </summary>
        protected override AssignerRegularity[] QuotePackage()
        {
            // The shared static array is returned directly, so any change a caller makes to it
            // affects every later call.
            return Options.Options.IsBroadcastFamily ? toolbarRegularities : new AssignerRegularity[0];
        }
    }
}
