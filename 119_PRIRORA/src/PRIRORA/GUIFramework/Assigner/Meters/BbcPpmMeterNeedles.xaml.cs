/*
 * Holds an otherwise empty user control and a needle that turns a metered level into a rotation
 * angle. The needle combines slots by taking their maximum and uses -45 when there is no value.
 * MeterTableScale converts the level to a fill for the IEC268PCBBBC scale, which is mapped
 * linearly across ±54.4 degrees and then clamped to ±47. AdjustNeedleSize places and sizes the
 * needle and cap from the container size and sets a shared rotation centre for both transforms.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for BbcPpmMeterNeedles.xaml
    /// </summary>
    public partial class BbcPpmMeterNeedles : UserControl
    {
        public BbcPpmMeterNeedles()
        {
            InitializeComponent();
        }
    }

    public class BbcPpmNeedle : MeterNeedle
    {
        #region Constants

        // Image aspect ratio
        private const double ScaleImageMainRatio = 1.5297297;

        // Needle scale 
        private const double NeedleRelativeYPos = 0.4571428;
        /// <summary>
        /// These relative positions are multiplied by a container dimension and by the aspect
        /// correction in AdjustNeedleSize.
        /// </summary>
        private const double NeedleRelativeXPos = 0.494952;
        private const double NeedleRelativeLength = 0.425;
        private const double NeedleRelativeYCentreOfRotation = 0.5514285;

        // Angle extents
        private const double ClampMaxAngle = 47;
        /// <summary>
        /// The clamp is narrower than the ±54.4 table range, so the needle stops at ±47 before
        /// either end of the table.
        /// </summary>
        private const double ClampMinAngle = -47;
        #endregion

        #region Constructor
        public BbcPpmNeedle()
        {
            ScaleType = MeterDisplayType.IEC268PCBBBC;

            // Together these give the linear span of 108.8 degrees that UpdateAngle maps the fill
            // onto.
            MeterTableMaxAngle = 54.4;
            MeterTableMinAngle = -MeterTableMaxAngle;

            // Both transforms start at the lower stop, so the needle rests there before the first
            // update.
            err.Angle = ClampMinAngle;
            rotate.Angle = ClampMinAngle;

            // With several slots, the loudest slot drives the needle, and -45 is the level used
            // when no value is present.
            m_signalLevel.CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Maximum;
            m_signalLevel.NullValue = -45;
        }
        #endregion

        /// <summary>
        /// For a fill of 0.5 the angle is -54.4 + 0.5 × 108.8 = 0, and for 0.9 it is 43.52, which
        /// is kept. For 1 the angle is 54.4 and is clamped to 47; for 0 it is -54.4 and is clamped
        /// to -47. Both transforms always receive the same angle.
        /// </summary>
        protected override void UpdateAngle()
        {
            double measuredLevel = m_signalLevel.Value;
            double rotationAngle = MeterTableMinAngle + MeterTableScale.GetMeterFill(measuredLevel, ScaleType, null) * (MeterTableMaxAngle - MeterTableMinAngle);

            // The exact limit values also take these branches, which give the same result as the
            // else branch would.
            if (rotationAngle <= ClampMinAngle)
            {
                err.Angle = ClampMinAngle;
                rotate.Angle = ClampMinAngle;
            }
            else if (rotationAngle >= ClampMaxAngle)
            {
                err.Angle = ClampMaxAngle;
                rotate.Angle = ClampMaxAngle;
            }
            else
            {
                err.Angle = rotationAngle;
                rotate.Angle = rotationAngle;
            }
        }
       
        /// <summary>
        /// ImageMainRatio is 1 when width/height equals 1.5297297. For a 566 × 370 container this
        /// gives x ≈ 280.1, y ≈ 169.1, a rotation centre ≈ 204.0 and a length of 157.25.
        /// </summary>
        protected override void AdjustNeedleSize(double containerHeight, double containerWidth)
		{
			double ImageMainRatio = ScaleImageMainRatio * containerHeight / containerWidth;

			double x_pos = containerWidth * NeedleRelativeXPos * ImageMainRatio;
			double y_pos = containerHeight * NeedleRelativeYPos * ImageMainRatio;
			double CenterOfRotation = containerHeight * NeedleRelativeYCentreOfRotation * ImageMainRatio;
			double NewLength = containerHeight * NeedleRelativeLength * ImageMainRatio;

			// NewHeight is used as the needle's width: 1% of the container width. The cap is half
			// as wide.
			double NewHeight = containerWidth * 0.01;
			
			needle.SetValue(Canvas.LeftProperty, x_pos);
			needle.SetValue(Canvas.TopProperty, y_pos);
			needle.SetValue(Canvas.WidthProperty, NewHeight);

			cap.SetValue(Canvas.LeftProperty, x_pos);
			cap.SetValue(Canvas.TopProperty, y_pos);
			cap.SetValue(Canvas.WidthProperty, NewHeight * 0.5);
			
            
            // CenterX is 0 and CenterY is the scaled centre, applied to both transforms so they
            // rotate about the same point.
            err.CenterY = rotate.CenterY = CenterOfRotation;			
			err.CenterX = rotate.CenterX = 0;

            // The cap and needle share the scaled length as their height.
            cap.Height  = needle.Height = NewLength;
		}
    }
}
