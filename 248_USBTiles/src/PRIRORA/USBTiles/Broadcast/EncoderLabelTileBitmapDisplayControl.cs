/*
 * Draws an encoder's value, its legend and an optional label into separate horizontal bands of one
 * tile's OLED bitmap. The constructor fixes each band's rectangle and font. The two
 * IDisplaysLegendOrValue methods then draw the legend and the value as prepare and value data
 * arrive. An optional child label control, added to the tile, feeds label text through its
 * PrepareChanged and DisplayChanged events. Every draw overwrites only its own band and is
 * followed by Send, so each update reaches the display at once.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.USBTiles.Broadcast
{
    public class EncoderLabelTileBitmapDisplayControl: TileBitmapDisplayControl, IDisplaysLegendOrValue
    {
        #region Fields

        /// <summary>
        /// The three X fields are never assigned in the constructor, so they stay 0 and each band
        /// starts at the left edge and spans the full bitmap width.
        /// </summary>
        protected readonly int m_encoderValueX;
        protected readonly int m_encoderValueY;
        protected readonly int m_encoderValueWidth;
        protected readonly int m_encoderValueHeight;
        protected readonly TileBitmapDisplayFonts.FontList m_encoderValueFont;

        protected readonly int m_encoderLegendX;
        protected readonly int m_encoderLegendY;
        protected readonly int m_encoderLegendWidth;
        protected readonly int m_encoderLegendHeight;
        protected readonly TileBitmapDisplayFonts.FontList m_encoderLegendFont;

        protected readonly int m_labelX;
        protected readonly int m_labelY;
        protected readonly int m_labelWidth;
        protected readonly int m_labelHeight;
        protected readonly TileBitmapDisplayFonts.FontList m_labelFont;
        protected readonly StringAlignment m_labelVerticalAlignment;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EncoderLabelTileBitmapDisplayControl");
        private readonly bool m_displayLegend;

        /// <summary>
        /// Set only by label prepare events; while it is false, label display events are ignored.
        /// Without a label control it stays false.
        /// </summary>
        private bool m_active;
        #endregion

        #region Constructors

        public EncoderLabelTileBitmapDisplayControl(Tile tile, string name, AssignerRegularity regularity, int regular, int index, TileBitmapDisplay tileBitmapDisplay,
                                                    bool displayLegend = true, bool createLabelControl = false)
            : base(name, regularity, regular, index, tileBitmapDisplay)
        {
            // By Default the Encoder Value appear in the bottom half of the OLED, the Legend in the 2nd quarter and the Label in the 1st.
            m_encoderValueY = tileBitmapDisplay.Bitmap.HalfHeight;
            m_encoderValueWidth = tileBitmapDisplay.Bitmap.Width;
            m_encoderValueHeight = tileBitmapDisplay.Bitmap.HalfHeight;
            m_encoderValueFont = TileBitmapDisplayFonts.FontList.Large;

            m_encoderLegendY = tileBitmapDisplay.Bitmap.OneQuarterHeight;
            m_encoderLegendWidth = tileBitmapDisplay.Bitmap.Width;
            m_encoderLegendHeight = tileBitmapDisplay.Bitmap.OneQuarterHeight;
            m_encoderLegendFont = TileBitmapDisplayFonts.FontList.Medium;

            m_labelY = 0;
            m_labelWidth = tileBitmapDisplay.Bitmap.Width;
            // Without a legend, the label takes the top half instead of the top quarter. With
            // HalfHeight 32 and OneQuarterHeight 16, the label spans rows 0 to 31 rather than 0 to
            // 15, and the legend band is never drawn.
            m_labelHeight = displayLegend ? tileBitmapDisplay.Bitmap.OneQuarterHeight : tileBitmapDisplay.Bitmap.HalfHeight;
            m_labelFont = TileBitmapDisplayFonts.FontList.Medium;
            m_labelVerticalAlignment = StringAlignment.Near;

            m_displayLegend = displayLegend;

            // The child control is wired to this instance's handlers before it is added to the
            // tile, and its name extends this control's name with ".Label".
            if (createLabelControl)
            {
                var label = new EventAssignerControl($"{name}.Label", regularity, regular, index);
                label.PrepareChanged += OnLabelPrepareChanged;
                label.DisplayChanged += OnLabelDisplayChanged;
                tile.AddControl(label);
            }
        }
        #endregion

        #region IDisplaysLegendOrValue
        void IDisplaysLegendOrValue.DisplayPrepareData(PrepareEventArgs prepareArgs)
        {
            // Any invalid output state blanks the value band here, because the value method draws
            // nothing in that case.
            if (prepareArgs.OutputValid != OutputValidity.OutputValid)
            {
                // New Display, let's clear it.
                DisplayValue(string.Empty);
            }

            // Prepare data.
            // dMAnTTs needs the label to be displayed even if the data didn't change.
            if (m_displayLegend)
            {
                string text;
                // A null or empty legend array draws an empty string, which blanks the legend
                // band.
                if (prepareArgs.Legends == null || prepareArgs.Legends.Length < 1)
                {
                    text = string.Empty;
                }
                else
                {
                    // The legends are copied into a list and handed, with the legend band and
                    // font, to the inherited FindStringToFit, whose result is what gets drawn.
                    var labels = new List<string>(prepareArgs.Legends);
                    text = FindStringToFit(labels, m_encoderLegendX, m_encoderLegendY, m_encoderLegendWidth, m_encoderLegendHeight, m_encoderLegendFont, true);
                }

                BitmapDisplay.Bitmap.DrawString(text, m_encoderLegendX, m_encoderLegendY, m_encoderLegendWidth, m_encoderLegendHeight,
                        m_encoderLegendFont, true, StringAlignment.Center, StringAlignment.Center, true, false, false);
                BitmapDisplay.Send();
            }
        }

        void IDisplaysLegendOrValue.DisplayValue(ValueDisplayStringGenerator generator, ValueEventArgs valueArgs, PrepareEventArgs prepareArgs, bool flag)
        {
            // Only valid output draws a value; otherwise nothing is drawn here, and blanking is
            // left to DisplayPrepareData.
            if (prepareArgs.OutputValid == OutputValidity.OutputValid)
            {
                DisplayValue(generator.FullDisplayString(valueArgs, prepareArgs));
            }
        }
        #endregion

        #region Private Members

        private void DisplayValue(string text)
        {
            BitmapDisplay.Bitmap.DrawString(text, m_encoderValueX, m_encoderValueY, m_encoderValueWidth, m_encoderValueHeight,
                    m_encoderValueFont, false, StringAlignment.Center, StringAlignment.Center, true, false, false);
            BitmapDisplay.Send();
        }

        private void OnLabelPrepareChanged(object sender, PrepareEventArgs args)
        {
            // Turning inactive clears the label band at once: passing null makes DisplayLabel draw
            // an empty string.
            m_active = args.OutputValid == OutputValidity.OutputValid;
            if (!m_active)
            {
                DisplayLabel(null);
            }
        }

        private void OnLabelDisplayChanged(object sender, ValueEventArgs args)
        {
            if (m_active)
            {
                List<string> labels;
                switch (args)
                {
                    case TextValueEventArgs e:
                        labels = new List<string> { e.TxtValue };
                        break;
                    case StringListValueEventArgs e:
                        labels = e.StringListValue;
                        break;
                    // An unsupported argument type is traced as an error and, through the null
                    // list, blanks the label rather than keeping the old text.
                    default:
                        labels = null;
                        traceSource.TraceEvent(TraceEventType.Error, 0, "DisplayLabel can't display value of type {0}.", args.GetType());
                        break;
                }

                DisplayLabel(labels);
            }
        }

        private void DisplayLabel(List<string> labels)
        {
            // Label text is centred horizontally but aligned vertically by
            // m_labelVerticalAlignment (Near), unlike the legend and value, which are centred both
            // ways.
            var text = (labels != null) ? FindStringToFit(labels, m_labelX, m_labelY, m_labelWidth, m_labelHeight,
                                                        m_labelFont, true)
                                           : string.Empty;
            BitmapDisplay.Bitmap.DrawString(text, m_labelX, m_labelY, m_labelWidth, m_labelHeight,
                m_labelFont, true, StringAlignment.Center, m_labelVerticalAlignment, true, false, false);
            BitmapDisplay.Send();
        }
        #endregion
    }
}
