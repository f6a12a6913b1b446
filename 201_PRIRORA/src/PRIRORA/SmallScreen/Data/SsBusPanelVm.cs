/*
 * Builds the detail panel view model for one numbered bus. It holds a format LED, an in switch, an
 * adjustable value and three label displays, all registered as children in the constructor. A
 * LevelBarParamsCalculator watches the value control. Whenever it reports a change, the handler
 * converts its proportions into the pixel position, width and sign of a bar segment that marks the
 * gap between the set level and the effective level. Load opens its own console-wide scope indexed
 * by this bus's number and binds the six controls under the prefix plus "Detail.".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GUIFramework.Assigner.Converters;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{
    public class SsBusPanelVm : ContainerViewModel
    {
        private readonly LedAssignerControlViewModel m_format;
        private readonly LedSwitchAssignerControlViewModel m_inButton;
        private readonly EffectiveRealAssignerControlViewModel m_value;
        private readonly LabelDisplayViewModel m_valueDisplay;
        private readonly LabelDisplayViewModel m_title;
        private readonly LabelDisplayViewModel m_funcType;
        /// <summary>
        /// These three fields describe the overlay segment drawn over the level bar; they are
        /// written only by the calculator's change handler.
        /// </summary>
        private int m_effectiveLevelPosition;
        private int m_effectiveLevelWidth;
        private bool m_positiveEffectiveLevel;
        private readonly string m_regularityPrefix;
        /// <summary>
        /// The bus number given by SsBusVm, from 1 to 12; Load uses it as the scope Index so each
        /// panel binds its own bus.
        /// </summary>
        private readonly int m_controlIndex;
        private readonly LevelBarParamsCalculator m_levelBarParamsCalc = new LevelBarParamsCalculator();

        // level bar pixel width
        private const double LEVEL_BAR_WIDTH = 115.0;

        // pixel offset of the level bar along the x-axis from the left of the control (in pixels)
        private const int LEVEL_BAR_X_PIXEL_OFFSET = 4;

        /// <summary>
        /// The calculator is attached to Value only after Value has been created, and the handler
        /// is subscribed last, so it never runs before every field exists.
        /// </summary>
        public SsBusPanelVm(int controlIndex, string regularityPrefix)
        {
            m_regularityPrefix = regularityPrefix;
            m_controlIndex = controlIndex;
            AddChildren(m_format = new LedAssignerControlViewModel());
            AddChildren(m_inButton = new LedSwitchAssignerControlViewModel());
            AddChildren(m_value = new EffectiveRealAssignerControlViewModel());
            AddChildren(m_valueDisplay = new LabelDisplayViewModel());
            AddChildren(m_title = new LabelDisplayViewModel());
            AddChildren(m_funcType = new LabelDisplayViewModel());
            m_levelBarParamsCalc.SetViewModel(this.Value);
            m_levelBarParamsCalc.ParamsChanged += m_levelBarParamsCalc_ParamsChanged;
        }

        #region "Properties"

        public LedAssignerControlViewModel Format
        {
            get
            {
                return m_format;
            }
        }

        public LedSwitchAssignerControlViewModel InButton
        {
            get
            {
                return m_inButton;
            }
        }

        public EffectiveRealAssignerControlViewModel Value
        {
            get
            {
                return m_value;
            }
        }

        public LabelDisplayViewModel ValueDisplay
        {
            get
            {
                return m_valueDisplay;
            }
        }

        public LabelDisplayViewModel Title
        {
            get
            {
                return m_title;
            }
        }

        public LabelDisplayViewModel FuncType
        {
            get
            {
                return m_funcType;
            }
        }

        public int EffectiveLevelPosition
        {
            get
            {
                return m_effectiveLevelPosition;
            }
            set
            {
                // Equal values return early, so a recalculation that leaves the segment where it
                // was raises no notification.
                if(m_effectiveLevelPosition == value)
                {
                    return;
                }
                m_effectiveLevelPosition = value;
                OnPropertyChanged("EffectiveLevelPosition");
            }
        }

        public int EffectiveLevelWidth
        {
            get
            {
                return m_effectiveLevelWidth;
            }
            set
            {
                if(m_effectiveLevelWidth == value)
                {
                    return;
                }
                m_effectiveLevelWidth = value;
                OnPropertyChanged("EffectiveLevelWidth");
            }
        }

        public bool IsEffectiveLevelPositive
        {
            get
            {
                return m_positiveEffectiveLevel;
            }
            set
            {
                if(m_positiveEffectiveLevel == value)
                {
                    return;
                }
                m_positiveEffectiveLevel = value;
                OnPropertyChanged("IsEffectiveLevelPositive");
            }
        }
        #endregion

        /// <summary>
        /// Recomputes the overlay from scratch on every change; any case not handled below leaves
        /// position 0, width 0 and positive true, which hides the segment.
        /// </summary>
        private void m_levelBarParamsCalc_ParamsChanged(object sender, EventArgs e)
        {
            var width = 0;
            var position = 0;

            var positive = true;

            // Without valid calculator output the segment is cleared rather than kept at its last
            // state.
            if(m_levelBarParamsCalc.VmOutputValid == OutputValidity.OutputValid)
            {
                // Base width is the pixel length of the set level, for example a proportion of 0.4
                // gives round(46.0) = 46 pixels.
                var baseWidth = (int)Math.Round(m_levelBarParamsCalc.BarWidthProportion * LEVEL_BAR_WIDTH);

                // Only when an effective value exists and differs from the set value is there a
                // segment to draw.
                if(m_levelBarParamsCalc.EffectiveValueProportion.HasValue && m_levelBarParamsCalc.EffectiveValueDiffers)
                {
                    // Pixel x of the effective level from the left of the control, for example 0.6
                    // gives 4 + 69 = 73.
                    var effectiveValueEnd = (LEVEL_BAR_X_PIXEL_OFFSET + (int)Math.Round(m_levelBarParamsCalc.EffectiveValueProportion.Value * LEVEL_BAR_WIDTH));
                    // With the numbers above, width is 73 - 46 - 4 = 23 and position is 4 + 46 =
                    // 50, so the segment runs from x 50 to x 73.
                    width = effectiveValueEnd - baseWidth - LEVEL_BAR_X_PIXEL_OFFSET;
                    position = LEVEL_BAR_X_PIXEL_OFFSET + baseWidth;
                    // An effective level below the set level gives a negative width, for example
                    // 0.2 gives end 27 and width 27 - 46 - 4 = -23; the segment is then flipped to
                    // start at 27 with width 23 and flagged as not positive, still ending at x 50.
                    if(width < 0)
                    {
                        width = Math.Abs(width);
                        position = effectiveValueEnd;
                        positive = false;
                    }
                }
            }

            // All three outputs are assigned on every run, and each setter raises a notification
            // only if its own value changed.
            EffectiveLevelPosition = position;
            EffectiveLevelWidth = width;
            IsEffectiveLevelPositive = positive;
        }

        /// <summary>
        /// The scope exists only inside the using block, so binding has to finish before it is
        /// disposed.
        /// </summary>
        public override void Load()
        {
            base.Load();

            using(var assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = m_controlIndex
            })
            {
                // The name path is the shared prefix plus "Detail.", the same path SsBusVm uses
                // for its select switches; here Index tells the twelve panels apart.
                assignerScope.Extend(m_regularityPrefix + "Detail.")
                .BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {Format, "Format"},
                    {InButton, "InButton"},
                    {Value, "Value"},
                    {ValueDisplay, "ValueDisplay"},
                    {Title, "Title"},
                    {FuncType, "FuncType"}
                });
            }
        }
    }
}
