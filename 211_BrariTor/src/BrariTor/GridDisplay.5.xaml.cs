using PRIRORA.DisplayUtils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for GridDisplay.xaml
    /// </summary>
    internal class GridDisplay : UserControl, System.Windows.Markup.IComponentConnector
    {
        private Pen gridPen;
        private bool _contentLoaded;
        private static readonly double s_textHeight = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridDisplay"/> class.
        /// </summary>
        public GridDisplay()
        {
            InitializeComponent();

            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());
        }

        #region Dependency Properties

        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register("GridColor", typeof(Brush), typeof(GridDisplay),
                new PropertyMetadata(Brushes.Transparent, new PropertyChangedCallback(OnGridColorPropertyChanged)));

        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register("GridVariableFrequency", typeof(double), typeof(GridDisplay),
                new PropertyMetadata(1000.0,new PropertyChangedCallback(OnGridVariableFrequencysPropertyChanged)));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(GridDisplay));

        public static readonly DependencyProperty GridScalesProperty =
            DependencyProperty.Register("GridScales", typeof(List<Scale>), typeof(GridDisplay));

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register("ShowGrid", typeof(bool), typeof(GridDisplay),
                    new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof(bool), typeof(GridDisplay),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        public double GridVariableFrequency
        {
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }

        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
            set { SetValue(GridFrequenciesProperty, value ); }
        }

        public List<Scale> GridScales
        {
            get { return (List<Scale>)GetValue(GridScalesProperty); }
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

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (GridDisplay)source;
            control.UpdatePen((Brush)e.NewValue);
            control.InvalidateVisual();
        }

        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            GridDisplay control = (GridDisplay)source;
            if (control.GridFrequencies.Count >= 1)
            {
                control.GridFrequencies[0].Value = (double)e.NewValue;
                control.InvalidateVisual();
            }
        }
        private void UpdatePen(Brush gridBrush)
        {
            Brush brush = gridBrush.Clone();
            brush.Opacity = 0.7;
            this.gridPen = new System.Windows.Media.Pen(brush, 1);
            this.gridPen.Freeze();
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout system. The rendering instructions for this element are not that used this method, but are instead that are invoked separately and asynchronously from layout and rendering.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (ShowGrid)
            {
                FormattedText text;

                //Draw vertical lines
                double posX = ActualWidth / (GridFrequencies.Count + 1);

                GuidelineSet guidelines = new GuidelineSet();

                double halfPenWidth = gridPen == null ? 0.5 : gridPen.Thickness / 2d;

                for (int i = 1; i < GridFrequencies.Count + 1; i++)
                    guidelines.GuidelinesX.Add(posX * i + halfPenWidth);

                drawingContext.PushGuidelineSet(guidelines);

                int count = 1;

                foreach (Frequency GridFrequencie in GridFrequencies)
                {
                    drawingContext.DrawLine(gridPen, new Point(posX * count, 0), new Point(posX * count, ActualHeight));

                    if (ShowScale)
                    {
                        if (GridFrequencie.Value < 1000)
                        {
                            text = new FormattedText(
                                GridFrequencie.Value.ToString("0"), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                                new System.Windows.Media.Typeface("Arial"), s_textHeight, Brushes.White);
                        }
                        else
                        {
                            text = new FormattedText(
                                (GridFrequencie.Value / 1000).ToString("0k"), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                                new System.Windows.Media.Typeface("Arial"), s_textHeight, Brushes.White);
                        }
                        text.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(text, new Point((posX * count) - 4, 0));
                        drawingContext.DrawText(text, new Point((posX * count) - 4, ActualHeight - s_textHeight));
                    }

                    count++;
                }

                drawingContext.Pop();

                if (ShowScale)
                {
                    double y0 = s_textHeight/2;
                    double pos = y0;

                    if (GridScales.Count > 1)
                    {
                        posX = (ActualHeight - s_textHeight - 2*y0) / (GridScales.Count - 1);
                    }
                    else
                    {
                        posX = ActualHeight - s_textHeight - 2 * y0;
                    }

                    foreach (Scale scale in GridScales)
                    {
                        text = new FormattedText(
                            scale.Value, CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                            new System.Windows.Media.Typeface("Arial"), s_textHeight, Brushes.White);

                        text.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(text, new Point(ActualWidth - 2, pos));

                        text.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(text, new Point(2, pos));
                        pos += posX;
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
            System.Uri resourceLocater = new System.Uri("/BrariTor;component/helperusercontrols/griddisplay.xaml", System.UriKind.Relative);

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
