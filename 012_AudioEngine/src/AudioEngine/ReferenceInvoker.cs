/*
 * Holds four float thresholds and classifies a reading against them with FormatLine; the
 * thresholds start at 0 until they are set.
 */
namespace AudioEngine
{
    internal class ReferenceInvoker
    {
        private float highAlarm;
        private float highWarning;
        private float lowWarning;
        private float lowAlarm;

        public ReferenceInvoker() { }
        public float HighAlarm { get { return highAlarm; } set { highAlarm = value; } }
        public float HighWarning { get { return highWarning; } set { highWarning = value; } }
        public float LowWarning { get { return lowWarning; } set { lowWarning = value; } }
        public float LowAlarm { get { return lowAlarm; } set { lowAlarm = value; } }

        internal enum MenuItemSerializer
        {
            activeManager = 0,
            wrapperSet = 1,
            outputDisposed = 2,
            optionsCollection = 3,
            windowHeader = 4
        }

        /// <summary>
        /// Checks are inclusive and go in order: high alarm, high warning, low alarm, low warning.
        /// With 70, 60, 10 and 5, a reading of 65 gives outputDisposed, 3 gives windowHeader and 30
        /// gives activeManager. Because the high checks come first, they win when the ranges
        /// overlap.
        /// </summary>
        public MenuItemSerializer FormatLine(float reading)
        {
            if (reading >= HighAlarm) return MenuItemSerializer.wrapperSet;
            if (reading >= HighWarning) return MenuItemSerializer.outputDisposed;

            if (reading <= LowAlarm) return MenuItemSerializer.windowHeader;
            if (reading <= LowWarning) return MenuItemSerializer.optionsCollection;

            return MenuItemSerializer.activeManager;
        }
    }
}
