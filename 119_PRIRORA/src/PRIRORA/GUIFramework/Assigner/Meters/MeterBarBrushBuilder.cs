/*
 * Builds and caches a frozen linear-gradient brush for a meter bar, with warning, caution and
 * stable colour bands. Derived classes implement UpdateBrush, which each setter here calls after
 * changing the display type, orientation or colours. The brush itself is laid out by
 * CreateBrushFromBreakPoints, which stores it in m_curBrush. GetBarBrush returns m_curBrush,
 * calling UpdateBrush first only while it is still null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public abstract class MeterBarBrushBuilder
    {
        protected Orientation m_orientation;
        protected MeterDisplayType m_meterDisplayType;
        /// <summary>
        /// Last brush built; it stays null until an UpdateBrush call sets it, and GetBarBrush
        /// treats null as the cue to build it.
        /// </summary>
        protected Brush m_curBrush;
        /// <summary>
        /// The three band colours keep the Color default until UpdateBrushColors is called.
        /// </summary>
        protected Color m_warningColor;
        protected Color m_cautionColor;
        protected Color m_stableColor;

        protected abstract void UpdateBrush();

        protected abstract void CallBrushChanged();


        protected MeterBarBrushBuilder(MeterDisplayType type,
                                       Orientation orientation = Orientation.Vertical)
        {
            m_meterDisplayType = type;
            m_orientation = orientation;
        }

        public void SetDisplayType(MeterDisplayType type)
        {
            m_meterDisplayType = type;
            UpdateBrush();
        }
        public void SetOrientation(Orientation orientation)
        {
            m_orientation = orientation;
            UpdateBrush();
        }
        /// <summary>
        /// All three colours are stored before a single rebuild, so the brush never mixes old and
        /// new colours.
        /// </summary>
        public void UpdateBrushColors(
            Color warningColor, Color cautionColor, Color stableColor)
        {
            m_warningColor = warningColor;
            m_cautionColor = cautionColor;
            m_stableColor = stableColor;
            UpdateBrush();
        }
        public Brush GetBarBrush()
        {
            if (m_curBrush == null)
            {
                UpdateBrush();
            }
            return m_curBrush;
        }

        //This won't include any padding for the warning bar
        protected void CreateBrushFromBreakPoints(
            double warningBp, double cautionBp,
            bool warningDisabled, bool cautionDisabled, bool reverse)
        {
            // Band widths are fractions of the bar measured from the warning end. For example,
            // warningBp 0.9 and cautionBp 0.7 give warning 1 − 0.9 = 0.1, caution 1 − 0.1 − 0.7 =
            // 0.2 and stable 1 − 0.1 − 0.2 = 0.7. A disabled band gets width 0 and the stable band
            // takes up the rest.
            var gscWarningBreak = warningDisabled ? 0 : (1.0 - warningBp);
            var gscCautionBreak = cautionDisabled ? 0 : (1.0 - gscWarningBreak - cautionBp);
            var gscGreenBreak = 1.0 - gscWarningBreak - gscCautionBreak;
            var gradColors = new GradientStopCollection();
            var curGscVal = 0d;//Will add to this
            // Each band adds two stops of the same colour, at its start and end offsets, so
            // neighbouring bands meet at one offset with a hard edge rather than a blend. With the
            // example above, the stops sit at 0 and 0.1, then 0.1 and 0.3, then 0.3 and 1.0.
            if (!warningDisabled)
            {
                gradColors.Add(new GradientStop(m_warningColor, curGscVal));
                curGscVal += gscWarningBreak;
                gradColors.Add(new GradientStop(m_warningColor, curGscVal));
            }
            if (!cautionDisabled)
            {
                gradColors.Add(new GradientStop(m_cautionColor, curGscVal));
                curGscVal += gscCautionBreak;
                gradColors.Add(new GradientStop(m_cautionColor, curGscVal));
            }
            gradColors.Add(new GradientStop(m_stableColor, curGscVal));
            curGscVal += gscGreenBreak;
            gradColors.Add(new GradientStop(m_stableColor, curGscVal));
            Point gscStart, gscEnd;
            // Offset 0 is the warning end. Vertical bars put it at the top unless reverse is set,
            // which moves it to the bottom. Horizontal bars put it at the right unless reverse is
            // set, which moves it to the left.
            if (m_orientation == Orientation.Vertical)
            {
                if (reverse)
                {
                    gscStart = new Point(0, 1);
                    gscEnd = new Point(0, 0);
                }
                else
                {
                    gscStart = new Point(0, 0);
                    gscEnd = new Point(0, 1);
                }
            }
            else
            {
                if (reverse)
                {
                    gscStart = new Point(0, 0);
                    gscEnd = new Point(1, 0);
                }
                else
                {
                    gscStart = new Point(1, 0);
                    gscEnd = new Point(0, 0);
                }
            }
            var linearGradientBrush = new LinearGradientBrush(gradColors)
            {
                StartPoint = gscStart, EndPoint = gscEnd
            };
            // The frozen copy cannot be modified, so GetBarBrush can hand it out repeatedly and
            // WPF can use it across threads.
            m_curBrush = (Brush)linearGradientBrush.GetAsFrozen();
        }
    }
}
