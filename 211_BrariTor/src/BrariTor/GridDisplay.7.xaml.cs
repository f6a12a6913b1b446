/*
 * Draws vertical grid lines, one per entry in GridFrequencies, spaced evenly across the width,
 * with optional frequency labels at the top and bottom of each line and a column of GridScales
 * labels down both edges. GridColor becomes a frozen 70%-opacity pen through UpdatePen, and
 * GridVariableFrequency overwrites the first entry of the frequency list. Changes to GridColor,
 * GridVariableFrequency, ShowGrid or ShowScale each lead to a redraw.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using PRIRORA.DisplayUtils;
using System;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for GridDisplay.xaml
    /// </summary>
    internal partial class GridDisplay : UserControl
    {
        /// <summary>
        /// Stays null until GridColor is first set, because the default Transparent value raises no
        /// change callback; OnRender allows for that when placing guidelines.
        /// </summary>
        private Pen gridPen;

        public GridDisplay()
        {
            InitializeComponent();
            // Neither list property has a registered default, so each control gets its own empty
            // lists here.
            SetValue( GridFrequenciesProperty, new List<Frequency>() );
            SetValue( GridScalesProperty, new List<Scale>() );
        }
        // Text does not need to be in resources at the moment, if additional languages are added this should be reconsidered

        private static readonly double s_textHeight = 10d;

        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register( "GridColor", typeof(Brush),
                                                                                                   typeof(GridDisplay),
                                                                                                   new PropertyMetadata( Brushes.Transparent,
                                                                                                                         OnGridColorPropertyChanged ) );

        /// <summary>
        /// Only a changed value reaches the callback, so the default 1000 is never copied into the
        /// frequency list.
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty = DependencyProperty.Register( "GridVariableFrequency", typeof(double),
                                                                                                                typeof(GridDisplay),
                                                                                                                new PropertyMetadata( 1000.0,
                                                                                                                                      OnGridVariableFrequencysPropertyChanged ) );

        public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register( "GridFrequencies", typeof(List<Frequency>),
                                                                                                         typeof(GridDisplay) );

        public static readonly DependencyProperty GridScalesProperty = DependencyProperty.Register( "GridScales", typeof(List<Scale>),
                                                                                                    typeof(GridDisplay) );


        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register( "ShowGrid", typeof(Boolean),
                                                                                                 typeof(GridDisplay),
                                                                                                 new FrameworkPropertyMetadata( true,
                                                                                                                                FrameworkPropertyMetadataOptions
                                                                                                                                    .BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender ) );

        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register( "ShowScale", typeof(Boolean),
                                                                                                  typeof(GridDisplay),
                                                                                                  new FrameworkPropertyMetadata( false,
                                                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                                                     .BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender ) );


        private static void OnGridColorPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var control = (GridDisplay)source;
            control.UpdatePen( (Brush)e.NewValue );
            // The pen is rebuilt before the redraw is requested, so the next OnRender uses the new
            // colour.
            control.InvalidateVisual();
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue( GridColorProperty ); }
            set { SetValue( GridColorProperty, value ); }
        }

        private static void OnGridVariableFrequencysPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var control = (GridDisplay)source;
            // With an empty list the value is only stored; otherwise it replaces the first
            // frequency and forces a redraw, since a List raises no change notice.
            if( control.GridFrequencies.Count >= 1 )
            {
                control.GridFrequencies[ 0 ].Value = (double)e.NewValue;
                control.InvalidateVisual();
            }
        }

       
        public double GridVariableFrequency
        {
            get { return (double)GetValue( GridVariableFrequencysProperty ); }
            set { SetValue( GridVariableFrequencysProperty, value ); }
        }

        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue( GridFrequenciesProperty ); }
            set { SetValue( GridFrequenciesProperty, value ); }
        }

        public List<Scale> GridScales
        {
            get { return (List<Scale>)GetValue( GridScalesProperty ); }
        }

        public Boolean ShowGrid
        {
            get { return (Boolean)GetValue( ShowGridProperty ); }
            set { SetValue( ShowGridProperty, value ); }
        }

        public Boolean ShowScale
        {
            get { return (Boolean)GetValue( ShowScaleProperty ); }
            set { SetValue( ShowScaleProperty, value ); }
        }

        private void UpdatePen( Brush brush )
        {
            // Brushes such as the Brushes members are frozen and would throw if their opacity were
            // changed, so a clone is made, which also leaves the caller's brush untouched.
            var translucentBrush = brush.Clone(); 
            translucentBrush.Opacity = 0.7;
            gridPen = new Pen( translucentBrush, 1 );
            gridPen.Freeze();
        }

        protected override void OnRender( DrawingContext drawingContext )
        {
            base.OnRender( drawingContext );
            if( ShowGrid )
            {
                FormattedText formatedText;
                var i = 1;

                // The width is split into one more part than there are frequencies so no line
                // falls on an edge: 400 units and 3 frequencies give lines at 100, 200 and 300.
                var width = ActualWidth / ( GridFrequencies.Count + 1 );
                var guidelines= new GuidelineSet();
                
                // Guidelines sit half a pen width past each line so 1-unit lines snap to whole
                // device pixels instead of blurring; 0.5, half of a 1-unit pen, is used while
                // gridPen is null.
                var thickness = gridPen == null ? 0.5d : gridPen.Thickness * 0.5;
                for( int n = 1; n < GridFrequencies.Count + 1; n++ )
                {
                    guidelines.GuidelinesX.Add( width * n  +thickness);
                }
                // The guidelines last until the Pop below, so they cover only the vertical lines
                // and their labels.
                drawingContext.PushGuidelineSet( guidelines );
                foreach( var freq in GridFrequencies )
                {
                    drawingContext.DrawLine( gridPen, new Point( width * i, 0 ), new Point( width * i, ActualHeight ) );
                    if( ShowScale )
                    {
                        //Draw line meter
                        if( freq.Value < 1000 )
                        {
                            // Values below 1000 are rounded to whole numbers; from 1000 up they
                            // are shown in thousands with a k, so 12000 becomes "12k". Labels here
                            // are white whatever GridColor is.
                            formatedText = new FormattedText( freq.Value.ToString( "0" ), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface( "Arial" ), s_textHeight, Brushes.White );
                        }
                        else
                        {
                            formatedText = new FormattedText( ( freq.Value / 1000 ).ToString( "0k" ), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface( "Arial" ), s_textHeight, Brushes.White );
                        }

                        formatedText.TextAlignment = TextAlignment.Right;
                        // Right alignment ends each label 4 units left of its line, at the top
                        // edge and a text height above the bottom.
                        drawingContext.DrawText( formatedText, new Point( width * i - 4, 0 ) );
                        drawingContext.DrawText( formatedText, new Point( width * i - 4, ActualHeight - s_textHeight ) );
                    }

                    i++;
                }
                drawingContext.Pop();
                if( ShowScale )
                {
                    // Half a text height is kept free at top and bottom.
                    var offset = s_textHeight/2;
                    var hori = offset;
                    if( GridScales.Count > 1 )
                    {
                        // width is reused as the vertical step: ActualHeight 220 and 5 scales give
                        // (220 - 10 - 10) / 4 = 50, so labels start at 5, 55, 105, 155 and 205.
                        // The Count > 1 test keeps the divisor above zero; a single scale is drawn
                        // once at 5.
                        width = ( ActualHeight - s_textHeight - 2 * offset ) / ( GridScales.Count - 1 );
                    }
                    else
                    {
                        width = ActualHeight - s_textHeight - 2 * offset;
                    }
                    foreach( var scale in GridScales )
                    {
                        // Each Scale's Value is used directly as the label text.
                        formatedText = new FormattedText( scale.Value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface( "Arial" ), s_textHeight, Brushes.White );

                        //Right scale
                        formatedText.TextAlignment = TextAlignment.Right;
                        // Each label is drawn right-aligned to end 2 units inside the right edge,
                        // then left-aligned to start 2 units inside the left edge.
                        drawingContext.DrawText( formatedText, new Point( ActualWidth - 2, hori ) );


                        // Left Scale
                        formatedText.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText( formatedText, new Point( 2, hori ) );

                        hori += width;
                    }
                }
            }
        }
    }
}
