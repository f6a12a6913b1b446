/*
 * Keeps one process-wide press-and-hold duration that starts at 500.0 and changes only through
 * ChangeCondition. The value is not checked.
 */
namespace PRIRORA.UtilsLib
{
    public class SolutionService
    {
        const double DefaultPressHoldDuration = 500.0;
        static double pressHoldDuration = DefaultPressHoldDuration;

        public static double PressHoldDuration
        {
            get { return pressHoldDuration; }
            private set { pressHoldDuration = value; }
        }

        public static void ChangeCondition (double duration)
        {
            PressHoldDuration = duration;
        }
    }
}
