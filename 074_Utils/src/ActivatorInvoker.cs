namespace PRIRORA.UtilsLib
{
    public class ActivatorInvoker
    {
        /// <summary>
        /// Default 500, with the unit not stated here. The setter is private, so CleanEditor is the
        /// only way to change it. The value is process-wide and not validated.
        /// </summary>
        static double pressHoldDuration = 500d;
        /// <summary>
        /// Threshold for determining how long a touch has to be held before
        /// it counts as a rest.
        /// </summary>
        public static double PressHoldDuration
        {
            get
            {
                return pressHoldDuration;
            }
            private set
            {
                pressHoldDuration = value;
            }
        }

        public static void CleanEditor(double userDataMap)
        {
            PressHoldDuration = userDataMap;
        }
    }
}
