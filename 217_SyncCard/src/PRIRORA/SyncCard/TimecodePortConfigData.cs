using System.Collections.Generic;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Holder for static timecode port configuration data
    /// </summary>
    public class TimecodePortConfigData
    {
        /// <summary>
        /// The three settings are plain storage with no validation, and all may be null or default
        /// until set.
        /// </summary>
        private IEnumerable<eFrameRate> supportedInternalFrameRates;
        /// <summary>
        /// Set/get the internal rates that this port supports.
        /// </summary>
        public IEnumerable<eFrameRate> SupportedInternalFrameRates
        {
            get { return supportedInternalFrameRates; }
            set { supportedInternalFrameRates = value; }
        }

        private TimecodeSourceNames supportedSourceNames;
        /// <summary>
        /// Set/get the timecode source names that this port supports.
        /// </summary>
        public TimecodeSourceNames SupportedSourceNames
        {
            get { return supportedSourceNames; }
            set { supportedSourceNames = value; }
        }

        private TimecodeSourceNames m_defaultSourceName;
        /// <summary>
        /// Set/get the default TimecodeSourceName
        /// </summary>
        public TimecodeSourceNames DefaultSourceName
        {
            get { return m_defaultSourceName; }
            set { m_defaultSourceName = value; }
        }
    }
}
