/*
 * Holds, for several DAW profiles, fixed tables that pair a decibel level with a fader position.
 * Each table is exposed through a public method that copies its keys and values into two read-only
 * lists. In every table both columns rise together, the first entry is -10000 dB at position 0 as
 * a floor, and the last entry is position 1023. The dictionaries are built during static
 * initialization, where ClampDecibels caps the top key of some tables. Callers get two parallel
 * lists whose entries at the same index belong together.
 */
namespace PRIRORA.DawControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class holds maps of fader decibel values to MCU fader positions
    /// for each supported DAW profile.
    /// </summary>
    public static class McuFaderGainMap
    {
        /// <summary>
        /// Keys are decibels and values are fader positions. Keys must be distinct, because a
        /// duplicate key, including one produced by ClampDecibels, would make the collection
        /// initializer throw and fail the whole type's initialization. Here ClampDecibels(10.0)
        /// leaves the top key at 10.0.
        /// </summary>
        private static readonly Dictionary<double, double> MixGainMap = new Dictionary<double, double>
        {
            { -10000.0,                0  },
            { -84.0,                   16 },
            { -60.0,                   70 },
            { -50.0,                  102 },
            { -40.0,                  164 },
            { -30.0,                  288 },
            { -20.0,                  414 },
            { -10.0,                  538 },
            { -5.0,                   670 },
            { 0.0,                    800 },
            { 5.0,                      972 },
            { ClampDecibels(10.0),                         1023 }
        };

        /// <summary>
        /// Sixteen points from -85 dB to +10 dB, with 0 dB at position 777;
        /// GetPriroraToLogicProDecibelAndFaderPositionValues returns this table.
        /// </summary>
        private static readonly Dictionary<double, double> PyramixGainMap = new Dictionary<double, double>
        {
            { -10000.0,              0    },
            { -85.0,                 9     },
            { -70.0,                 12    },
            { -60.0,                 28    },
            { -50.0,                 90    },
            { -40.0,                 160   },
            { -30.0,                 249   },
            { -20.0,                 330   },
            { -15.0,                 404   },
            { -10.0,                 475   },
            { -6.0,                  617   },
            { -3.0,                  702   },
            { 0.0,                   777   },
            { 3.0,                   853   },
            { 6.0,                   927   },
            { 10.0,                  1023  }
        };

        /// <summary>
        /// Fourteen points; 0 dB sits at position 804, and the next point up is 6 dB at 955.
        /// </summary>
        private static readonly Dictionary<double, double> CubaseGainMap = new Dictionary<double, double>
        {
            { -10000.0,              0    },
            { -85.0,                 11    },
            { -70.0,                 25    },
            { -60.0,                 46    },
            { -50.0,                 110   },
            { -40.0,                 175   },
            { -30.0,                 300   },
            { -20.0,                 426   },
            { -15.0,                 480   },
            { -10.0,                 553   },
            { -5.0,                  678   },
            { 0.0,                   804   },
            { 6.0,                   955   },
            { 10.0,                  1023  }
        };

        /// <summary>
        /// Uses mostly 6 dB and 12 dB steps above -60 dB; its top key is ClampDecibels(10.0), which
        /// stays 10.0.
        /// </summary>
        private static readonly Dictionary<double, double> StudioOneGainMap = new Dictionary<double, double>
        {
            { -10000.0,              0    },
            { -85.0,                 28    },
            { -70.0,                 36    },
            { -60.0,                 40    },
            { -54.0,                 77    },
            { -48.0,                 114   },
            { -36.0,                 212   },
            { -24.0,                 360   },
            { -12.0,                 507   },
            { -6.0,                  630   },
            { 0.0,                   778   },
            { 6.0,                   925   },
            { ClampDecibels(10.0),   1023  }
        };

        /// <summary>
        /// Unlike the other tables, this one tops out at +6 dB, so position 1023 corresponds to 6
        /// dB and no key exceeds it; its lowest point above the floor is -69 dB at position 2.
        /// </summary>
        private static readonly Dictionary<double, double> LiveGainMap = new Dictionary<double, double>
        {
            { -10000.0,                 0    },
            { -69.0,                    2    },
            { -66.0,                    11   },
            { -60.0,                    35   },
            { -54.0,                    69   },
            { -48.0,                    106  },
            { -42.0,                    146  },
            { -36.0,                    191  },
            { -30.0,                    244  },
            { -24.0,                    309  },
            { -18.0,                    409  },
            { -12.0,                    563  },
            { -6.0,                     716  },
            { 0.0,                      870  },
            { 6.0,                      1023 }
        };

        /// <summary>
        /// ClampDecibels(12.0) yields 10.0, so the final key is 10.0 dB rather than 12 dB; this
        /// works only because no other entry already uses 10.0.
        /// </summary>
        private static readonly Dictionary<double, double> LunaGainMap = new Dictionary<double, double>()
        {
            { -10000.0,              0    },
            { -85.0,                 18   },
            { -60.0,                 26   },
            { -50.0,                 96   },
            { -40.0,                 160  },
            { -30.0,                 248  },
            { -20.0,                 327  },
            { -10.0,                 471  },
            { -6.0,                  606  },
            { 0.0,                   771  },
            { 6.0,                   926  },
            { ClampDecibels(12.0),                      1023 }
        };
        
        /// <summary>
        /// Caps a decibel value at 10.0 and leaves lower values unchanged: 12.0 becomes 10.0 and
        /// -6.0 stays -6.0. Because it is a static method, calling it from the static field
        /// initializers does not depend on field order.
        /// </summary>
        private static double ClampDecibels(double decibels)
        {
            return Math.Min(decibels, 10.0);
        }

        /// <summary>
        /// As with LunaGainMap, ClampDecibels(12.0) makes the top key 10.0;
        /// GetPriroraToPyramixDecibelAndFaderPositionValues returns this table.
        /// </summary>
        private static readonly Dictionary<double, double> ULessPSixteenGainMap = new Dictionary<double, double>()
        {
            { -10000.0, 0 },
            { -85.0, 33 },
            { -60.0, 48 },
            { -50.0, 112 },
            { -40.0, 176 },
            { -30.0, 301 },
            { -20.0, 426 },
            { -10.0, 552 },
            { -6.0, 651 },
            { 0.0, 800 },
            { 6.0, 941 },
            { ClampDecibels(12.0), 1023 }
        };

        /// <summary>
        /// Each getter follows the same pattern. ToList copies the dictionary's keys and values
        /// into new lists, so callers cannot change the shared table. A Dictionary enumerates Keys
        /// and Values in matching order, so decibelValues[i] pairs with faderPositionValues[i].
        /// </summary>
        public static void GetPriroraToGenericMcuDecibelAndFaderPositionValues(
            out IReadOnlyList<double> decibelValues,
            out IReadOnlyList<double> faderPositionValues)
        {
            decibelValues = MixGainMap.Keys.ToList().AsReadOnly();
            faderPositionValues = MixGainMap.Values.ToList().AsReadOnly();
        }

        public static void GetPriroraToLogicProDecibelAndFaderPositionValues(
            out IReadOnlyList<double> decibelValues,
            out IReadOnlyList<double> faderPositionValues)
        {
            decibelValues = PyramixGainMap.Keys.ToList().AsReadOnly();
            faderPositionValues = PyramixGainMap.Values.ToList().AsReadOnly();
        }

        public static void GetPriroraToCubaseDecibelAndFaderPositionValues(
            out IReadOnlyList<double> decibelValues,
            out IReadOnlyList<double> faderPositionValues)
        {
            decibelValues = CubaseGainMap.Keys.ToList().AsReadOnly();
            faderPositionValues = CubaseGainMap.Values.ToList().AsReadOnly();
        }

        public static void GetPriroraToStudioOneDecibelAndFaderPositionValues(
            out IReadOnlyList<double> decibelValues,
            out IReadOnlyList<double> faderPositionValues)
        {
            decibelValues = StudioOneGainMap.Keys.ToList().AsReadOnly();
            faderPositionValues = StudioOneGainMap.Values.ToList().AsReadOnly();
        }

        /// <summary>
        /// Callers of this method get the only table whose highest key is 6.0 dB.
        /// </summary>
        public static void GetPriroraToAbletonLiveDecibelAndFaderPositionValues(
            out IReadOnlyList<double> decibelValues,
            out IReadOnlyList<double> faderPositionValues)
        {
            decibelValues = LiveGainMap.Keys.ToList().AsReadOnly();
            faderPositionValues = LiveGainMap.Values.ToList().AsReadOnly();
        }

        public static void GetPriroraToLunaDecibelAndFaderPositionValues(
            out IReadOnlyList<double> decibelValues,
            out IReadOnlyList<double> faderPositionValues)
        {
            decibelValues = LunaGainMap.Keys.ToList().AsReadOnly();
            faderPositionValues = LunaGainMap.Values.ToList().AsReadOnly();
        }
        /// <summary>
        /// Reads ULessPSixteenGainMap, whose twelve entries end at 10.0 dB after clamping.
        /// </summary>
        public static void GetPriroraToPyramixDecibelAndFaderPositionValues(
            out IReadOnlyList<double> decibelValues,
            out IReadOnlyList<double> faderPositionValues)
        {
            decibelValues = ULessPSixteenGainMap.Keys.ToList().AsReadOnly();
            faderPositionValues = ULessPSixteenGainMap.Values.ToList().AsReadOnly();
        }
    }
}
