/*
 * Defines the pan width control as a DirectoryToken with bounds -100 to 100, shown as a WidthKnob
 * and tied to the Width and LeftRight pan parameters; all behaviour lives in the base, configured
 * with a NodeTree over XyPanner.LimitWidth.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    internal class Width : DirectoryToken
    {
        private static readonly RealValueEventArgs widthDefaultRVEA = new RealValueEventArgs( 100 );

        private static readonly RealValueEventArgs colorEnabledRVEA = new RealValueEventArgs( 100 );

        /// <summary>
        /// colorEnabled chooses the default value object and is also forwarded to the base.
        /// </summary>
        public Width(string name, AssignerRegularity regularity, int groupNumber, int subGroup, PanSection panSection, bool colorEnabled = false )
            : base(name, regularity, groupNumber, subGroup, StandardLegends.PanWidthLegends, panSection,
                   colorEnabled ? colorEnabledRVEA : widthDefaultRVEA,
                   -100, 100, DisplayAs.WidthKnob, PanParameter.Width, PanParameter.LeftRight,
                   new NodeTree( XyPanner.LimitWidth ), colorEnabled )
        {
        }
    }
}
