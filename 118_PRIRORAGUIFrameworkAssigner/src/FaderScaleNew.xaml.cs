/*
 * Draws a fader scale from a comma-separated list of labels, drawing each label as text with a
 * small dot for its tick, running down the control or across it depending on Orientation. If the
 * first DataContext is a SelectableRealAssignerControlData, each label is parsed as a number and
 * placed where the view model's value maps it to a control position. Otherwise the labels are
 * spaced evenly from one end to the other. Changing the labels, the orientation, the visibility or
 * the size invalidates the visual, so OnRender lays everything out again.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Interaction logic for FaderScaleNew.xaml
    /// </summary>
    public partial class FaderScaleNew : Control
    {
        /// <summary>
        /// Stays null unless the first DataContext has this type; OnRender chooses its layout based
        /// on whether this is null.
        /// </summary>
        private SelectableRealAssignerControlData  _realAssignerControlViewModel = null;
        public FaderScaleNew()
        {
            InitializeComponent();
           this.DataContextChanged += DataContextSet;

        }

        public static readonly DependencyProperty ScaleLabelsProperty =
            DependencyProperty.Register("ScaleLabels", typeof(string), typeof(FaderScaleNew),
                new PropertyMetadata(string.Empty, OnScaleLabelsPropertyChanged));

        void DataContextSet(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing on the first change means only the first DataContext ever assigned is
            // examined; later contexts leave this field unchanged.
            this.DataContextChanged -= DataContextSet;
             
             if (!(DataContext is SelectableRealAssignerControlData context))
                    return;
             _realAssignerControlViewModel = context;
        }

        private static void OnScaleLabelsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((FaderScaleNew)source).InvalidateVisual();
        }
        
        public string ScaleLabels
        {
            get { return (string)GetValue(ScaleLabelsProperty); }
            set { SetValue(ScaleLabelsProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty = 
            DependencyProperty.Register("Orientation", typeof (Orientation), typeof (FaderScaleNew),
                new PropertyMetadata(Orientation.Vertical, OnOrientationPropertyChanged));

        private static void OnOrientationPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((FaderScaleNew)source).InvalidateVisual();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            string[] labels = ScaleLabels.Split(',');

            int labelCount = labels.Length;

            // With fewer than two labels the even spacing below would divide by zero, so nothing
            // is drawn; an empty string splits into one label and draws nothing. Hidden controls
            // are skipped too.
            if (labelCount < 2 || !IsVisible)
                return;

            // Vertical defaults: text is right-aligned at the horizontal middle, and ticks are
            // ActualHeight/(count-1) apart. For example, "10,0,-10,-∞" at height 300 puts ticks at
            // 0, 100, 200 and 300.
            double valueRatio = ActualWidth / 2;
            double scaleWidth = ActualHeight / (labelCount - 1);
            double textTrim = FontSize / 2;
            double valueOffset = 2;

            if (Orientation == Orientation.Horizontal)
            {
                valueRatio = ActualHeight / 2;
                scaleWidth = ActualWidth / (labelCount - 1);
               
            }

            for (int i = 0; i < labelCount; ++i)
            {
                string labelValue = labels[i];
  
               
                FormattedText formattedText;

                // Sets tick text (default)
                if (labels[i].Contains("-∞"))
                {
                    formattedText = new FormattedText(labels[i].Trim('-'), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretch), FontSize+4, Foreground);
                    labelValue = (-85).ToString(CultureInfo.InvariantCulture);
                }
                    
                else if (labels[i] == "0")
                {
                    formattedText = new FormattedText(labels[i], CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretch), FontSize+2, Foreground);
                }
                else
                {
                    // Minus signs are removed for display only; labelValue keeps the sign, so
                    // "-10" is shown as "10" but placed at -10.
                    formattedText = new FormattedText(labels[i].Trim('-'), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretch), FontSize, Foreground);
                }
                 
                    
                

                  // Half the text height, used to centre each label vertically on its tick.
                  textTrim = formattedText.Height / 2;

                if (Orientation == Orientation.Vertical)
                {
                    formattedText.TextAlignment = TextAlignment.Right;
                    if (_realAssignerControlViewModel == null)
                    {
                        drawingContext.DrawText(formattedText, new Point(valueRatio, i * scaleWidth - textTrim));
                        drawingContext.DrawEllipse(Foreground, null, new Point(ActualWidth - 2.5, i * scaleWidth), 2.5, 2.5);
                    }
                    else
                    {
                        // scaleWidth first receives the parsed number and then the pixel offset;
                        // labels that fail to parse are skipped. The control position is scaled by
                        // height/10 and measured up from the bottom: a position of 7.5 at height
                        // 200 gives 200 - 150 = 50.
                        if (double.TryParse(labelValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out scaleWidth))
                        {
                            scaleWidth = ActualHeight - ((_realAssignerControlViewModel.RealValueViewModel.Value.ValueToControlPosition(scaleWidth) * ActualHeight) / 10);
                            drawingContext.DrawText(formattedText, new Point(valueRatio, scaleWidth - textTrim));
                            drawingContext.DrawEllipse(Foreground, null, new Point(ActualWidth - 2.5, scaleWidth), 2.5, 2.5);
                        }
                    }
                }
                else
                {
                    formattedText.TextAlignment = TextAlignment.Center;
                    if (_realAssignerControlViewModel == null)
                    {
                        // The "0" label sits at the top edge while the others drop by valueOffset;
                        // the tick dot runs along the bottom edge.
                        if(labels[i]=="0")
                        drawingContext.DrawText(formattedText, new Point(i*scaleWidth, 0));
                        else
                            drawingContext.DrawText(formattedText, new Point(i * scaleWidth, valueOffset));
                        drawingContext.DrawEllipse(Foreground, null, new Point(i * scaleWidth, ActualHeight - 2.5), 2.5, 2.5);
                    }
                    else
                    {
                        if (double.TryParse(labelValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out scaleWidth))
                        {
                            // The same mapping across the width, without the flip: position 2.5 at
                            // width 400 gives x = 100.
                            scaleWidth = _realAssignerControlViewModel.RealValueViewModel.Value.ValueToControlPosition(scaleWidth) * ActualWidth / 10;
                            if (labels[i] == "0")
                                drawingContext.DrawText(formattedText, new Point(scaleWidth, 0));
                            else
                                drawingContext.DrawText(formattedText, new Point(scaleWidth, valueOffset));
                            drawingContext.DrawEllipse(Foreground, null, new Point(scaleWidth, ActualHeight - 2.5), 2.5, 2.5);
                        }
                    }
                }
            }
        }


         
        /// <summary>
        /// OnRender draws nothing while the control is hidden, so becoming visible or changing size
        /// triggers a fresh render.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
                InvalidateVisual();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsVisible)
                InvalidateVisual();
        }

        
    }
}
