using System;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// Provides default gains from a source format component to a destination component.
    /// </summary>
    public interface IDefaultXyPanner
    {
        /// <summary>
        /// Raised when the default gains change, so cached gains should be re-read.
        /// </summary>
        event EventHandler DefaultGainsChanged;

        /// <summary>
        /// Returns the gain of the input source format component.
        /// </summary>
        double GetGain(FormatComponent sourceFormatComponent, FormatComponent destFormatComponent);
    }
}
