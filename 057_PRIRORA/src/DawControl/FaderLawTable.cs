namespace DawControl {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Internal table that maps dB levels to the corresponding fader values to send to a mixer.
    /// </summary>
    internal static class FaderLawTable {
        #region Private members

        /// <summary>
        /// Keys are dB breakpoints in ascending order, and values are the matching fader values.
        /// For example, 0 dB maps to 766 and -10 dB maps to 572. The -10000 key stands for silence
        /// and maps to 0.
        /// </summary>
        private static readonly Dictionary<double, double> Table;

        /// <summary>
        /// Limits a dB level to a maximum of +10dB.
        /// </summary>
        ///
        /// <param name="decibels"> The dB level. </param>
        ///
        /// <returns> The dB level, at most +10. </returns>
        private static double LimitTopBreakpoint( double decibels ) {
            return Math.Min( decibels, 10 );
        }
        #endregion

        #region Public members

        /// <summary>
        /// Gets the internal fader law table in standard double format.
        /// </summary>
        ///
        /// <param name="decibels">    [out] The dB level breakpoints. </param>
        /// <param name="faderLevels"> [out] The fader level breakpoints. </param>
        public static void GetFaderLaw( out IReadOnlyList<double> decibels, out IReadOnlyList<double> faderLevels ) {
            // Keys and Values enumerate in the same order, so index i of both lists forms one
            // pair. The copies keep callers from changing the table.
            decibels    = Table.Keys.ToList().AsReadOnly();
            faderLevels = Table.Values.ToList().AsReadOnly();
        }
        #endregion

        /// <summary>
        /// Initializes the <see cref="FaderLawTable"/> class.
        /// </summary>
        static FaderLawTable() {
            double b = 12;

            // Each key must be unique, because adding a duplicate key throws while the class is
            // being initialised.
            Table = new Dictionary<double, double> {
                {
                -10000, 0
            }, {
                -84, 16
            }, {
                -60, 70
            }, {
                -50, 100
            }, {
                -40, 132
            }, {
                -30, 256
            }, {
                -20, 378
            }, {
                -10, 572
            }, {
                -5, 668
            }, {
                0, 766
            }, {
                5, 872
            }, {
                Math.Min(b, 10), 1022
            }
            };
        }
    }
}
