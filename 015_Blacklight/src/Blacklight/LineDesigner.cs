using PRIRORA.Severity;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Connections;
using System;

namespace Blacklight
{
    /// <summary>
    /// Declares an abstract Blacklight environment that does not report a sample rate status.
    /// </summary>
    abstract class LineDesigner:IBlacklightEnvironment
    {
        #region Construction

        protected LineDesigner()
        {
        }

        #endregion

        #region IBlacklightEnvironment Members

        /// <summary>
        /// Always throws, so a derived environment must supply its own status before any caller
        /// reads it.
        /// </summary>
        SampleRateStatus IBlacklightEnvironment.SampleRateStatus
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
