/*
 * Holds compile-time constants for the device: its title, its default name, and two audio input
 * channels and two audio output channels.
 */
using System;

namespace PRIRORA.ANI22 {
    public class Constants {
        #region Parameters

        public const String Title = "ANI22";
        public const String DefaultName = "Renvelia-ANI22";
        
        #endregion Parameters

        #region Audio

        /// <summary>
        /// Because these are const, their values are copied into any assembly that references them,
        /// so changing them requires rebuilding those assemblies.
        /// </summary>
        public const UInt16 AudioChannelInputCount = 2;
        public const UInt16 AudioChannelOutputCount = 2;

        #endregion Audio
    }
}
