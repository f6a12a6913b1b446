using System;
using JetBrains.Annotations;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Event argument to events about <see cref="MadiPortRangeDriver"/>s.
    /// </summary>
    public class MadiPortRangeDriverEventArgs : EventArgs
    {
        /// <summary>
        /// The driver.
        /// </summary>
        [NotNull]
        private readonly MadiPortRangeDriver nameToken;

        /// <summary>
        /// Constructor
        /// </summary>
        public MadiPortRangeDriverEventArgs([NotNull] MadiPortRangeDriver madiPortRangeDriver)
        {
            // No null check is done here; callers must pass a driver.
            nameToken = madiPortRangeDriver;
        }

        /// <summary>
        /// The driver.
        /// </summary>
        [NotNull]
        public MadiPortRangeDriver MadiPortRangeDriver
        {
            get
            {
                return nameToken;
            }
        }
    }
}
