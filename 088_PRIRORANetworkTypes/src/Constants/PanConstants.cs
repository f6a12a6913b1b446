/*
 * Pan positions and panner limits. Left to right runs from -1 to 1 with centre at 0, while front
 * to rear and bottom to top run from 0 to 1. So Front and Bottom share 0, and Rear and Top share
 * 1.
 */
namespace PRIRORA.NetworkTypes.Constants
{
    public static class PanConstants
    {
        // Pan Normalised values
        public const double Left = -1.0;
        public const double LeftCentre = -0.5;
        public const double Centre = 0;
        public const double RightCentre = 0.5;
        public const double Right = 1;
        public const double Front = 0.00;
        public const double MidFrontRear = 0.50;
        public const double Rear = 1;
        public const double WideFrontRear = 0.16;
        public const double Bottom = 0.00;
        public const double Top = 1;

        // Pan Panner Values
        public const double MaxWidth = 100.0;  // [%]
        public const double MaxDepth = 100.0;  // [%]
        public const double MaxHeight = 100.0; // [%]
        public const double MaxDivergence = 100.0; // [%]
        public const double MinThetaAngle = -180.0; // [deg]
        public const double MaxThetaAngle = 180.0;  // [deg]
        public const double CentreThetaAngle = 0.0; // [deg]
        public const double MinThetaSpread = 0.0;     // [deg]
        public const double MaxThetaSpread = 360.0; // [deg]
        /// <summary>
        /// Theta width runs from -300 to 300 degrees, wider than the 360-degree spread range, and
        /// it can be negative, while spread cannot.
        /// </summary>
        public const double MinThetaWidth = -300.0;   // [deg]
        public const double MaxThetaWidth = 300.0;  // [deg]
    }
}
