using PRIRORA.DisplayUtils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for EQGridDisplay.xaml
    /// </summary>
    internal class EQGridDisplay : UserControl, System.Windows.Markup.IComponentConnector
    {
        private Pen gridPen;
        private Pen auxiliaryPen;
        private bool _contentLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="EQGridDisplay"/> class.
        /// </summary>
        public EQGridDisplay()
        {
            InitializeComponent();

            SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        #region Dependency Properties

        /// <summary>
        /// GridColor Dependency Property
        /// </summary>
        // Using a DependencyProperty as the backing store for GridColor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register("GridColor", typeof(Brush), typeof(EQGridDisplay), 
                new PropertyMetadata(Brushes.Transparent,
                    new PropertyChangedCallback(OnGridColorPropertyChanged)));

        /// <summary>
        /// EQThumbSize Dependency Property
        /// </summary>
        // Using a DependencyProperty as the backing store for EQThumbSize.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EQThumbSizeProperty =
            DependencyProperty.Register("EQThumbSize", typeof(int), typeof(EQGridDisplay), new PropertyMetadata(22));

        /// <summary>
        /// GridFrequencies Dependency Property
        /// </summary>
        // Using a DependencyProperty as the backing store for GridFrequencies.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(EQGridDisplay));

        /// <summary>
        /// ShowGrid Dependency Property
        /// </summary>
        // Using a DependencyProperty as the backing store for ShowGrid.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register("ShowGrid", typeof(bool), typeof(EQGridDisplay),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// ShowScale Dependency Property
        /// </summary>
        // Using a DependencyProperty as the backing store for ShowScale.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof(bool), typeof(EQGridDisplay),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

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

        #endregion

        private void UpdatePens(Brush gridBrush)
        {
            this.gridPen = new Pen(gridBrush, 1);
            this.gridPen.Freeze();

            auxiliaryPen = new Pen(gridBrush, 1);
            auxiliaryPen.Freeze();
        }

        // define the call back static function GridColor...

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (EQGridDisplay)source;
            control.UpdatePens((Brush)e.NewValue);
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            base.OnRender(dc);

            if (ShowGrid)
            {
                double posX = (ActualWidth - EQThumbSize) / 11;
                double posY;

                double thumbOffset = EQThumbSize / 2;
                double y0 = ActualHeight / 2;

                // define the freq. lines
                dc.DrawLine(gridPen, new Point(thumbOffset, ActualHeight / 2), new Point(ActualWidth - thumbOffset, ActualHeight / 2));

                int count = 1;
                FormattedText text;

                foreach (Frequency frequency in GridFrequencies)
                {
                    posY = posX * count;
                    count++;

                    dc.DrawLine(gridPen, new Point(posY + thumbOffset, thumbOffset), new Point(posY + thumbOffset, ActualHeight - thumbOffset));

                    if (ShowScale)
                    {
                        if (frequency.Value < 1000)
                        {
                            text = new FormattedText(
                            frequency.Value.ToString(), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                            new System.Windows.Media.Typeface("Arial"), 10, GridColor);
                        }
                        else
                        {
                            text = new FormattedText(
                            (frequency.Value / 1000).ToString("0 K"), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                            new System.Windows.Media.Typeface("Arial"), 10, GridColor);
                        }
                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(posY + thumbOffset, thumbOffset - 10));
                        dc.DrawText(text, new Point(posY + thumbOffset, ActualHeight - thumbOffset));
                    }
                }

                if (ShowScale)
                {
                    posY = (ActualHeight - thumbOffset) / 40;
                    for (int i = 2; i <= 20; i += 2)
                    {
                        text = new FormattedText(
                            i.ToString(), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                            new System.Windows.Media.Typeface("Arial"), 10, GridColor);

                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(thumbOffset, y0 - i * posY));
                        dc.DrawText(text, new Point(thumbOffset, y0 + i * posY - text.Height));

                        text.TextAlignment = TextAlignment.Left;
                        dc.DrawText(text, new Point(ActualWidth - thumbOffset, y0 - i * posY));
                        dc.DrawText(text, new Point(ActualWidth - thumbOffset, y0 + i * posY - text.Height));
                    }
                }
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/eqgriddisplay.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
    }
}
