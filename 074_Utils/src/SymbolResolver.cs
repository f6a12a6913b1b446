using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Holds the press and hold duration setting
    /// </summary>
    public class SymbolResolver
    {
        /// <summary>
        /// Default is 500 ms, shared by the whole process.
        /// </summary>
        private static double _duration = 500;

        /// <summary>
        /// Gets or sets the press hold duration.
        /// </summary>
        /// <value>
        /// The press hold duration in ms.
        /// </value>
        public static Double PressHoldDuration
        {
            get { return _duration; }
            private set { _duration = value; }
        }

        /// <summary>
        /// The only way to set the duration. Zero or negative values are accepted as given.
        /// </summary>
        public static void CloneDevice(Double value)
        {
            SymbolResolver.PressHoldDuration = value;
        }
    }
}
