/*
 * Draws evenly spaced vertical lines, one per entry in GridFrequencies. When ShowScale is set, it
 * adds white frequency labels at the top and bottom of each line and a column of GridScales text
 * down both edges. A change to GridVariableFrequency overwrites the value of the first frequency
 * entry and triggers a redraw, so that line's label follows the bound value. The line pen is a 70%
 * opacity copy of GridColor, rebuilt on each color change. The lines are snapped to device pixels
 * with guidelines while they are drawn.
 */
using System.Collections.Generic;
using System.Globalization;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using PRIRORA.DisplayUtils;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for MenuConverterMethodTree.xaml
    /// </summary>
    internal partial class MenuConverterMethodTree : UserControl
    {
        public static readonly System.Windows.DependencyProperty GridColorProperty = System.Windows.DependencyProperty.Register("GridColor", typeof(Brush), typeof(MenuConverterMethodTree), new System.Windows.PropertyMetadata(Brushes.Transparent, new System.Windows.PropertyChangedCallback(OnGridColorPropertyChanged)));

        /// <summary>
        /// Used as the font size of every label and as the height reserved for one label in the
        /// vertical layout.
        /// </summary>
        private static readonly double s_textHeight = 10;

        /// <summary>
        /// Default 1000; the change callback writes into GridFrequencies[0], so a value set while
        /// that list is empty is never copied into it later.
        /// </summary>
        public static readonly System.Windows.DependencyProperty GridVariableFrequencysProperty = System.Windows.DependencyProperty.Register("GridVariableFrequency", typeof(double), typeof(MenuConverterMethodTree), new System.Windows.PropertyMetadata(1000d, new System.Windows.PropertyChangedCallback(OnGridVariableFrequencysPropertyChanged)));

        public static readonly System.Windows.DependencyProperty GridFrequenciesProperty = System.Windows.DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(MenuConverterMethodTree));

        public static readonly System.Windows.DependencyProperty GridScalesProperty = System.Windows.DependencyProperty.Register("GridScales", typeof(List<Scale>), typeof(MenuConverterMethodTree));

        public static readonly System.Windows.DependencyProperty ShowGridProperty = System.Windows.DependencyProperty.Register("ShowGrid", typeof(bool), typeof(MenuConverterMethodTree), new System.Windows.FrameworkPropertyMetadata(true, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly System.Windows.DependencyProperty ShowScaleProperty = System.Windows.DependencyProperty.Register("ShowScale", typeof(bool), typeof(MenuConverterMethodTree), new System.Windows.FrameworkPropertyMetadata(false, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Stays null until GridColor first changes from its Transparent default, since
        /// UpdateGridPen runs only from the change callback.
        /// </summary>
        private Pen _gridPen;

        private static void OnGridColorPropertyChanged(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((MenuConverterMethodTree)source).UpdateGridPen((Brush)e.NewValue);
        }

        public System.Windows.Media.Brush GridColor
        {
            get
            {
                return (Brush)GetValue(GridColorProperty);
            }

            set
            {
                SetValue(GridColorProperty, value);
            }
        }

        private static void OnGridVariableFrequencysPropertyChanged(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            MenuConverterMethodTree grid = (MenuConverterMethodTree)source;

            // The Frequency object is changed in place, so whoever supplied the list sees the new
            // value too.
            if (grid.GridFrequencies.Count >= 1)
            {
                grid.GridFrequencies[0].Value = (double)e.NewValue;
                // Changing an element raises no property change, so the redraw has to be requested
                // explicitly.
                grid.InvalidateVisual();
            }
        }

        public double GridVariableFrequency
        {
            get
            {
                return (double)GetValue(GridVariableFrequencysProperty);
            }

            set
            {
                SetValue(GridVariableFrequencysProperty, value);
            }
        }

        public List<Frequency> GridFrequencies
        {
            get
            {
                return (List<Frequency>)GetValue(GridFrequenciesProperty);
            }

            set
            {
                SetValue(GridFrequenciesProperty, value);
            }
        }

        public List<Scale> GridScales
        {
            get
            {
                return (List<Scale>)GetValue(GridScalesProperty);
            }
        }

        public bool ShowGrid
        {
            get
            {
                return (bool)GetValue(ShowGridProperty);
            }
            set
            {
                SetValue(ShowGridProperty, value);
            }
        }

        public bool ShowScale
        {
            get
            {
                return (bool)GetValue(ShowScaleProperty);
            }
            set
            {
                SetValue(ShowScaleProperty, value);
            }
        }


        public MenuConverterMethodTree()
        {
            InitializeComponent();

            // Per-instance lists; without them both properties would read null and OnRender would
            // throw on Count.
            this.SetValue(GridFrequenciesProperty, new List<Frequency>());
            this.SetValue(GridScalesProperty, new List<Scale>());
        }

        private void UpdateGridPen(System.Windows.Media.Brush brush)
        {
            // Setting Opacity on a frozen brush would throw, and on a shared brush it would dim
            // every user of that brush, so a copy is changed instead.
            Brush newBrush = brush.Clone();
            newBrush.Opacity = 0.7;
            _gridPen = new Pen(newBrush, 1);
            _gridPen.Freeze();
            // Redraws with the new pen, because GridColor is not registered with AffectsRender.
            InvalidateVisual();
        }



        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (ShowGrid)
            {
                FormattedText text;


                double interval;

                int i;

                // The full width is split into Count + 1 equal gaps. For example, 3 frequencies on
                // 400 px give interval 100 and lines at 100, 200 and 300; an empty list draws no
                // lines.
                interval = ActualWidth / (GridFrequencies.Count + 1);


                GuidelineSet guides = new GuidelineSet();

                // Each guideline sits half the pen thickness (0.5 px for the 1 px pen) past its
                // line, so the stroke snaps to whole device pixels instead of spreading across
                // two.
                double offset = _gridPen == null ? 1 : _gridPen.Thickness / 2;

                for (i = 1; i < GridFrequencies.Count + 1; i++)
                {
                    guides.GuidelinesX.Add(interval * i + offset);
                }

                // Applies to every draw until the matching Pop after the loop, so only the lines
                // and frequency labels are snapped.
                drawingContext.PushGuidelineSet(guides);

                i = 1;

                double DPI = VisualTreeHelper.GetDpi(this).PixelsPerDip;

                foreach (Frequency g in GridFrequencies)
                {
                    drawingContext.DrawLine(_gridPen, new System.Windows.Point(interval * i, 0), new System.Windows.Point(interval * i, ActualHeight));

                    if (ShowScale)
                    {
                        if (g.Value < 1000)
                        {
                            // Labels under 1000 are rounded to whole numbers, and larger ones are
                            // shown in thousands, e.g. 800.4 gives "800" and 12000 gives "12k".
                            text = new FormattedText(g.Value.ToString("0"), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White, DPI);
                        }
                        else
                        {
                            text = new FormattedText((g.Value / 1000).ToString("0k"), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White, DPI);
                        }

                        // Right-aligned text ends at its origin, so each label ends 4 px left of
                        // its line; the bottom copy starts one label height above the bottom edge.
                        text.TextAlignment = System.Windows.TextAlignment.Right;

                        drawingContext.DrawText(text, new System.Windows.Point(interval * i - 4, 0));
                        drawingContext.DrawText(text, new System.Windows.Point(interval * i - 4, ActualHeight - s_textHeight));
                    }

                    // Incremented after drawing, so the first line is at one interval rather than
                    // at zero.
                    i++;
                }

                drawingContext.Pop();

                if (ShowScale)
                {
                    // Scale labels start half a label height below the top, and the layout leaves
                    // the same margin at the bottom plus one label height for the last label.
                    double dist = s_textHeight / 2;
                    double f = dist;

                    if (GridScales.Count > 1)
                    {
                        // Count - 1 gaps put the last label's top at ActualHeight - 15. For
                        // example, height 220 with 5 scales gives interval 50 and tops at 5, 55,
                        // 105, 155 and 205.
                        interval = (ActualHeight - s_textHeight - 2 * dist) / (GridScales.Count - 1);
                    }
                    else
                    {
                        // With one scale only f = 5 is used, so this branch just avoids dividing
                        // by zero; with no scales the loop draws nothing.
                        interval = ActualHeight - s_textHeight - 2 * dist;
                    }

                    foreach (Scale s in GridScales)
                    {
                        text = new FormattedText(s.Value, CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White, DPI);

                        text.TextAlignment = System.Windows.TextAlignment.Right;
                        // Each label is drawn twice: right-aligned to end 2 px from the right
                        // edge, then left-aligned to start 2 px from the left edge.
                        drawingContext.DrawText(text, new System.Windows.Point(ActualWidth - 2, f));

                        text.TextAlignment = System.Windows.TextAlignment.Left;
                        drawingContext.DrawText(text, new System.Windows.Point(2, f));

                        f += interval;
                    }
                }
            }
        }
    }
}
