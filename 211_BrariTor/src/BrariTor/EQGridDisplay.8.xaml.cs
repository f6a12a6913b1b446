/*
 * Draws a grid inside the control: a horizontal centre line and one evenly spaced vertical line
 * per entry in GridFrequencies, inset by half of EQThumbSize on each edge. When ShowScale is set,
 * each vertical line gets its frequency as a label above and below, and the numbers 2 to 20 are
 * drawn in steps of two above and below the centre line on both sides. Setting GridColor rebuilds
 * the frozen pens OnRender draws with, and OnRender reads the other properties afresh on each
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using PRIRORA.DisplayUtils;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for EQGridDisplay.xaml
    /// </summary>
    internal partial class EQGridDisplay : UserControl
    {
        /// <summary>
        /// Built from GridColor by UpdatePens; it stays null until GridColor is first set, because
        /// the default Transparent value raises no change callback.
        /// </summary>
        private Pen gridPen;
        private Pen auxiliaryGridPen;

        public EQGridDisplay()
        {
            InitializeComponent();
            // The registration gives GridFrequencies no default, so each control gets its own
            // empty list here; with no public setter, callers fill this list rather than replace
            // it.
            SetValue( GridFrequenciesProperty, new List<Frequency>() );
        }

        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register( "GridColor", typeof(Brush),
                                                                                                   typeof(EQGridDisplay),
                                                                                                   new PropertyMetadata( Brushes.Transparent,
                                                                                                                         OnGridColorPropertyChanged ) );

        /// <summary>
        /// Half of this size (integer division, so 22 gives 11) is kept free on each edge, and the
        /// full size is taken off the width before the vertical lines are spaced.
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty = DependencyProperty.Register( "EQThumbSize", typeof(int),
                                                                                                     typeof(EQGridDisplay),
                                                                                                     new PropertyMetadata(22) );
        public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register( "GridFrequencies",
                                                                                                         typeof(List<Frequency>),
                                                                                                         typeof(EQGridDisplay) );

        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register( "ShowGrid", typeof(Boolean),
                                                                                                 typeof(EQGridDisplay),
                                                                                                 new FrameworkPropertyMetadata( true,
                                                                                                                                FrameworkPropertyMetadataOptions
                                                                                                                                    .BindsTwoWayByDefault ) );

        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register( "ShowScale", typeof(Boolean),
                                                                                                  typeof(EQGridDisplay),
                                                                                                  new FrameworkPropertyMetadata( false,
                                                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                                                     .BindsTwoWayByDefault ) );



        /// <summary>
        /// Freezing makes each pen unmodifiable, so a new pair is built on every GridColor change
        /// instead of editing the old ones.
        /// </summary>
        private void UpdatePens( Brush brush )
        {
            gridPen = new Pen(brush, 1);
            gridPen.Freeze();
            auxiliaryGridPen = new Pen(brush, 1);
            auxiliaryGridPen.Freeze();
            
        }
        
        private static void OnGridColorPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
        {
            var control = (EQGridDisplay)source;
            control.UpdatePens((Brush)e.NewValue);
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue( GridColorProperty ); }
            set { SetValue( GridColorProperty, value ); }
        }
        public int EQThumbSize
        {
            get { return (int)GetValue( EQThumbSizeProperty ); }
            set { SetValue( EQThumbSizeProperty, value ); }
        }
        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue( GridFrequenciesProperty ); }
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
        
        protected override void OnRender( DrawingContext dc )
		{
		    base.OnRender( dc );
			if( ShowGrid )
			{
			    // The usable width is split into 11 equal steps: ActualWidth 572 and EQThumbSize
			    // 22 give a step of 50, so with offset 11 the vertical lines fall at x = 61, 111,
			    // 161 and so on.
			    double xPosition = ( ActualWidth - EQThumbSize ) / 11;
                double hori;
			    var offset = EQThumbSize/ 2;
                var middleY = ActualHeight / 2d;
                FormattedText formatedText;
			    // Starting at 1 puts the first vertical line one step in from the left inset
			    // rather than on it.
			    var i = 1;
                // The centre line at half the height is the line the side labels are measured
                // from.
                dc.DrawLine( gridPen, new Point(offset, ActualHeight/2), new Point(ActualWidth-offset, ActualHeight/2));
				foreach( var frequency in GridFrequencies)
				{
				    hori = xPosition *i;
				    i++;
                    //draw vertical line
				    dc.DrawLine( gridPen, new Point( hori + offset, offset ), new Point( hori + offset, ActualHeight - offset ) );
					if( ShowScale )
					{
						//Draw line meter 
						if( frequency.Value < 1000)
						{
						    // Invariant culture keeps the decimal separator the same whatever the
						    // user's locale.
						    formatedText = new FormattedText( frequency.Value.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface( "Arial" ), 10, GridColor );
						}
						else
						{
						    // From 1000 up the value is shown in thousands, rounded to a whole
						    // number with a literal " K", so 16000 becomes "16 K".
						    formatedText = new FormattedText( (frequency.Value/1000f).ToString("0 K"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface( "Arial" ), 10, GridColor );
						}
						// Right alignment ends each label at the line's x position; it is drawn
						// ten units above the top inset and again just below the bottom inset.
						formatedText.TextAlignment = TextAlignment.Right;
						dc.DrawText( formatedText, new Point( hori + offset, offset-10 ) );
						dc.DrawText( formatedText, new Point( hori + offset, ActualHeight- offset) );
					}
				}
                if( ShowScale )
			    {
			        // Half the height minus the inset gets 40 steps, so n = 20 reaches the top:
			        // ActualHeight 222 and offset 11 give deltaY 5.275, and the outermost upper
			        // label sits at y = 5.5.
			        var deltaY = ((ActualHeight - offset)/40f);
                    for (int n = 2; n <= 20; n+=2)
                    {
                        formatedText = new FormattedText(n.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);

                        //Left scale
                        formatedText.TextAlignment = TextAlignment.Right;
                        dc.DrawText(formatedText, new Point(offset, middleY - (n * deltaY)));
                        // Labels below the centre move up by their own height, so their bottom
                        // edge lands on the mark, mirroring the upper labels.
                        dc.DrawText(formatedText, new Point(offset, middleY + (n * deltaY)- formatedText.Height));
                        
                        //Right Scale
                        formatedText.TextAlignment = TextAlignment.Left;
                        // The same text is reused; left alignment makes the right-hand copies
                        // start at the right inset, while the left-hand copies end at the left
                        // inset.
                        dc.DrawText(formatedText, new Point(ActualWidth-offset, middleY - (n*deltaY)));
                        dc.DrawText(formatedText, new Point(ActualWidth - offset, middleY + (n * deltaY) - formatedText.Height));
                    }
			    }
            }
        }
    }
}
