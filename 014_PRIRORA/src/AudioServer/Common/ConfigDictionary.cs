/*
 * Defines the height pan control as a ServerList preset: range 0 to 100, shown as Height, driving
 * PanParameter.Height with BottomTop as the second parameter. The default is 100 whichever default
 * the caller picks. A TeltanexResolver built around XyPanner.LimitHeight is passed in together
 * with the useAlternateDefault flag.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace AudioServer.Common {
        /// <summary>
        /// Maps height.
        /// </summary>
        internal class ConfigDictionary : ServerList {
            private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);
            private static readonly RealValueEventArgs alternateDefaultValue = new RealValueEventArgs(100);

            /// <summary>
            /// useAlternateDefault selects the default object and is also forwarded to the base.
            /// </summary>
            public ConfigDictionary(String name, AssignerRegularity regularity, int index, int subIndex, PanSection panSection,
                                     Boolean useAlternateDefault = false)
                : base(name, regularity, index, subIndex, StandardLegends.PanHeightLegends, panSection, useAlternateDefault ? alternateDefaultValue : defaultValue, 0, 100, DisplayAs.Height,
                        PanParameter.Height, PanParameter.BottomTop, new TeltanexResolver(XyPanner.LimitHeight), useAlternateDefault) { }
        }
}
