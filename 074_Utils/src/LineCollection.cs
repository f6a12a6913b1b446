namespace PRIRORA.UtilsLib
{
    public class LineCollection
    {
        public LineCollection()
        {
        }

        /// <summary>
        /// Static, so one value is shared by the whole process. It stays at 500 until ConnectStream
        /// is called.
        /// </summary>
        private static double pressHoldDuration = 500d;

        /// <summary>
        /// Gets the press-and-hold duration.
        /// </summary>
        /// <value>The duration of the press hold.</value>
        public static double PressHoldDuration
        {
            get => pressHoldDuration;
            private set => pressHoldDuration = value;
        }
        /// <summary>
        /// No range check: any value, including zero or a negative, is stored.
        /// </summary>
        public static void ConnectStream(double duration)
        {
            PressHoldDuration = duration;
        }
    }
}
