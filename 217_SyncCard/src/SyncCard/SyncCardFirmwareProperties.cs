using System.Collections.Generic;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
    /// <summary>
    /// Stores several sync card properties that are built into its firmware.
    /// </summary>
    public class SyncCardFirmwareProperties
    {
        /// <summary>
        /// Left null until assigned; the constructor sets no defaults.
        /// </summary>
        private IEnumerable<eFrameRate> supportedInternalFrameRates;
        /// <summary>
        /// Every property here is a plain field with no validation, so callers must fill them in
        /// themselves.
        /// </summary>
        private TimecodeSourceNames supportedSourceNames;
        /// <summary>
        /// Applies only when the card auto-selects its timecode source.
        /// </summary>
        private TimecodeSourceNames defaultSourceName;


        public SyncCardFirmwareProperties()
        {
        }


        /// <summary>
        /// The frame rates that the sync card supports for internally-generated timecode.
        /// </summary>
        public IEnumerable<eFrameRate> SupportedInternalFrameRates
        {
            get
            {
                return supportedInternalFrameRates;
            }
            set
            {
                supportedInternalFrameRates = value;
            }
        }

        /// <summary>
        /// The source names that the sync card supports.
        /// </summary>
        public TimecodeSourceNames SupportedSourceNames
        {
            get
            {
                return supportedSourceNames;
            }
            set
            {
                supportedSourceNames = value;
            }
        }

        /// <summary>
        /// The source name that the sync card uses by default if it is set to auto-select sources.
        /// </summary>
        public TimecodeSourceNames DefaultSourceName
        {
            get
            {
                return defaultSourceName;
            }
            set
            {
                defaultSourceName = value;
            }
        }



    }
}
