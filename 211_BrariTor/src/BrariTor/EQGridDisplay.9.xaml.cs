using PRIRORA.DisplayUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrariTor
{

    internal class VectorEventArgsServerLayout : UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Pen for vertical line.
        /// </summary>
        private Pen _PenForVerticalLine;

        /// <summary>
        /// Pen for horizontal line.
        /// </summary>
        private Pen _PenForHorizontalLine;

        /// <summary>
        /// Whether the component has already been loaded.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VectorEventArgsServerLayout()
        {
            InitializeComponent();
            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }
    

        /// <summary>
        ///  Color to draw grid lines.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register("GridColor", typeof(Brush), typeof(VectorEventArgsServerLayout), new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

        /// <summary>
        ///  Diameter of EQ Thumb Icon
        /// </summary>
        public static readonly DependencyProperty EQThumbSizeProperty = DependencyProperty.Register("EQThumbSize", typeof(int), typeof(VectorEventArgsServerLayout), new PropertyMetadata(22));

        /// <summary>
        /// List of frequecy value and display string for each vertical dash-line. <see cref="Frequency"/>
        /// </summary>
        public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(VectorEventArgsServerLayout));

        /// <summary>
        /// A flag to tell whether display <see cref="VectorEventArgsServerLayout"/> or not.
        /// </summary>
        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register("ShowGrid", typeof(bool), typeof(VectorEventArgsServerLayout), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// A flag to tell whether display scale in <see cref="VectorEventArgsServerLayout"/> or not.
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register("ShowScale", typeof(bool), typeof(VectorEventArgsServerLayout), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        private void PrintStub(Brush newValue)
        {
            _PenForVerticalLine = new Pen(newValue, 1.0d);
            _PenForVerticalLine.Freeze();
            _PenForHorizontalLine = new Pen(newValue, 1.0d);
            _PenForHorizontalLine.Freeze();
        }
        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((VectorEventArgsServerLayout)source).PrintStub((Brush)e.NewValue);
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }
        public int EQThumbSize
        {
            get { return (int)GetValue(EQThumbSizeProperty); }
            set { SetValue(EQThumbSizeProperty, value); }
        }
        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
        }
        public bool ShowGrid
        {
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }
        protected override void OnRender(DrawingContext dc) 
        {
            base.OnRender(dc);
            // If ShowGrid is set to false, then just return from this method.
            if ( ShowGrid == false )    
                return;

            // Calculate gap between two consecutive vertical dash lines.
            double gap = (ActualWidth - EQThumbSize) / 11;

            // x = horizontal position of each dash line
            double x;
            double margin = EQThumbSize / 2;
            double midY = ActualHeight / 2;
            dc.DrawLine(_PenForHorizontalLine, new Point(margin, ActualHeight / 2), new Point(ActualWidth - margin, ActualHeight / 2));
            int markerIndex = 1;
            foreach (Frequency f in GridFrequencies)
            {
                x = gap * markerIndex;
                markerIndex += 1;
                dc.DrawLine(_PenForVerticalLine, new Point(x + margin, margin), new Point(x + margin, ActualHeight - margin));
                if (ShowScale)
                {
                    // TEXT STUFF
                    FormattedText formattedText;
                    if (f.Value < 1000)
                    {
                        double center = f.Value;
                        formattedText = new FormattedText(center.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                    }
                    else
                    {
                        formattedText = new FormattedText((f.Value / 1000).ToString("0 K"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                    }
                    formattedText.TextAlignment = TextAlignment.Right;
                    // Top of text
                    dc.DrawText(formattedText, new Point(x  + margin, margin - 10));
                    // Bottom of text
                    dc.DrawText(formattedText, new Point(x + margin, ActualHeight - margin));
                }


            }
            if (ShowScale) 
            {
                double dbGap = (ActualHeight - margin) / 40; // +/-20dB
                for (int db = 2; db <= 20; db += 2)
                {
                    FormattedText formattedText = new FormattedText(db.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                    formattedText.TextAlignment = TextAlignment.Right;
                    // Left top
                    dc.DrawText(formattedText, new Point(margin, midY - db * dbGap));
                    // Left bottom
                    dc.DrawText(formattedText, new Point(margin, midY + db * dbGap - formattedText.Height));
                    formattedText.TextAlignment = TextAlignment.Left;
                    // Right top
                    dc.DrawText(formattedText, new Point(ActualWidth - margin, midY - db * dbGap));
                    // Right bottom
                    dc.DrawText(formattedText, new Point(ActualWidth - margin, midY + db * dbGap - formattedText.Height));

                }
            }
              
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        /// <exception cref="System.Windows.Markup.XamlParseException">XamlParseException.</exception>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/BrariTor;component/helperusercontrols/eqgriddisplay.xaml", System.UriKind.Relative);
#line 1 "..\..\HelperUserControls\EQGridDisplay.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocator);
#line default
#line hidden
        }
        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="connectionId">Connect ID.</param>
        /// <param name="target">Connect target object.</param>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }
    }
}
