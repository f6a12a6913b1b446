/*
 * Maps a DisplayAs value to the unit suffix shown next to it, returning an empty string for kinds
 * that have no unit. Only TIME reads the optional DisplayUnits argument, and every other case
 * ignores it.
 */
namespace PRIRORA.TalbeVik.DisplayNames
{
    using NetworkTypes;

    public static class DisplayAsExtensions
    {
        /// <summary>
        /// displayUnits defaults to NoDisplayUnits, which gives the TIME fallback of "ms". For
        /// example, GetDefaultUnits(DisplayAs.TIME) returns "ms", while passing TIME_UNITS_BPM
        /// returns "BPM".
        /// </summary>
        public static string GetDefaultUnits(this DisplayAs displayAs,
            DisplayUnits displayUnits = DisplayUnits.NoDisplayUnits)
        {
            switch (displayAs)
            {
                case DisplayAs.DBU30:
                case DisplayAs.DB:
                case DisplayAs.RATIO_DB:
                case DisplayAs.RATIO_DB_MAKE_UP_GAIN:
                    return "dB";
                case DisplayAs.DBU:
                    return "dBu";
                case DisplayAs.DBSPL:
                    return "dBSPL";
                case DisplayAs.DBFS:
                    return "dBFS";
                case DisplayAs.FREQ:
                    return "Hz";
                case DisplayAs.TIME:
                    // TIME is the only case whose suffix depends on displayUnits. Any unit not
                    // listed here, NoDisplayUnits included, gives milliseconds.
                    switch (displayUnits)
                    {
                        case DisplayUnits.TIME_UNITS_MINUTES:
                            return "min";
                        case DisplayUnits.TIME_UNITS_SECONDS:
                            return "s";
                        case DisplayUnits.TIME_UNITS_HZ:
                            return "Hz";
                        case DisplayUnits.TIME_UNITS_BPM:
                            return "BPM";
                        default:
                            return "ms";
                    }
                case DisplayAs.PERCENT:
                    return "%";
                case DisplayAs.SPEED:
                    return "m/s";
                // These four scaling kinds and GAIN_SCALING below all show the same "%" suffix as
                // PERCENT.
                case DisplayAs.HEADROOM_SCALING:
                case DisplayAs.OUTPUT_SCALING:
                case DisplayAs.SLIDER_INPUT_SCALING:
                case DisplayAs.SLIDER_HEADROOM_SCALING:
                    return "%";
                case DisplayAs.GAIN_SCALING:
                    return "%";
                case DisplayAs.CALIBRATION:
                    return "mV/Pa";
                case DisplayAs.NUMBER_OF_STANDING_ROOM_LISTENERS:
                    return "stn";
                case DisplayAs.TEMPO:
                    return "BPM";
                case DisplayAs.DISTANCE:
                    return "m";
                case DisplayAs.ANGLE_ONESIDED:
                case DisplayAs.ANGLE_TWOSIDED:
                    return "°";
                case DisplayAs.OCTAVE_RATIO:
                    return ":1";
                // Scales and dropdowns don't have default units
                case DisplayAs.CONFIDENCE_SCALING:
                case DisplayAs.LEVEL_RATIO_SCALING:
                case DisplayAs.STRING_LIST:
                case DisplayAs.NUMBERED_ITEMS:
                case DisplayAs.PORT:
                // Any DisplayAs value without its own case also lands here, so it shows no units.
                default:
                    return string.Empty;
            }
        }
    }
}
