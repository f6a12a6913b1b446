namespace PRIRORA.UtilsLib
{
        /// <summary>Enumeration describing the chassis 'personality' of system  (for instance Tempest has both CONSOLE and 
        /// METER_BRIDGE personalities.</summary>
        public enum HardwarePlatform
        {
                /// <summary>
                /// Platform has not been set.
                /// </summary>
                Unset                           = 0,
                /// <summary>
                ///  For Tempest consoles
                /// </summary>
                TempestConsole                  = 1,
                /// <summary>
                /// For Tempest MeterBridge
                /// </summary>
                TempestMeterBridge              = 2,
                /// <summary>
                /// A computer as a host for debugging.  For debugging only.
                /// </summary>
                PC                              = 3
        }
        

        /// <summary>Enumeration describing the OS platform on which the software executes.</summary>
        public enum SoftwarePlatform
        {
                /// <summary>
                /// Not set.
                /// </summary>
                Unset   = 0,
                /// <summary>
                /// Windows OS.
                /// </summary>
                Windows = 1,
                /// <summary>
                /// Windows CE or WES
                /// </summary>
                WindowsEmbedded = 2,
                /// <summary>
                /// Mac OS
                /// </summary>
                MacOS = 3,
                /// <summary>
                /// A flavour of Linux
                /// </summary>
                Linux   = 4,
        }

        /// <summary>
        /// An enumeration which represents the version of macOS being run on a macOS host.
        /// </summary>
        public enum MacOsVersion
        {
                /// <summary>
                /// Initial unset / reset value.
                /// </summary>
                Unset = 0,
                /// <summary>
                /// Either not a macOS system or failed to retrieve info.
                /// </summary>
                Unknown = 1,
                HighSierra,
                Mojave,
                Catalina,
                BigSur,
                Monterey,
        }
        
}
