namespace BrariTor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
	using System.CodeDom.Compiler;
    using System.Windows.Markup;

    internal class ActionRegistryTree : UserControl, IComponentConnector
    {
        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register("GridColor", typeof(Brush), typeof(ActionRegistryTree),
            new PropertyMetadata(Brushes.Transparent, new PropertyChangedCallback(OnGridColorPropertyChanged)));

        public static readonly DependencyProperty GridVariableFrequencysProperty =
            DependencyProperty.Register("GridVariableFrequency", typeof(double), typeof(ActionRegistryTree), 
            new PropertyMetadata(1000e0, new PropertyChangedCallback(OnGridVariableFrequencysPropertyChanged)));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<PRIRORA.DisplayUtils.Frequency>), typeof(ActionRegistryTree));

        public static readonly DependencyProperty GridScalesProperty = 
            DependencyProperty.Register("GridScales", typeof(List<PRIRORA.DisplayUtils.Scale>), typeof(ActionRegistryTree)); 

        public static readonly DependencyProperty ShowGridProperty = 
            DependencyProperty.Register("ShowGrid", typeof(bool), typeof(ActionRegistryTree),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof(bool), typeof(ActionRegistryTree), 
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly double s_textHeight = 10e0;

        private static void OnGridColorPropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((ActionRegistryTree)source).UpdateGridPen((Brush)e.NewValue);
            ((ActionRegistryTree)source).InvalidateVisual();
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var tree = ((ActionRegistryTree)source);
            if (tree.GridFrequencies.Count >= 1) {
                tree.GridFrequencies[0].Value = (double)e.NewValue;
                tree.InvalidateVisual();
            }
        }

        public double GridVariableFrequency
        {
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }

        public List<PRIRORA.DisplayUtils.Frequency> GridFrequencies
        {
            get { return (List<PRIRORA.DisplayUtils.Frequency>)GetValue(GridFrequenciesProperty); }
            set { SetValue(GridFrequenciesProperty, value); }
        }

        public List<PRIRORA.DisplayUtils.Scale> GridScales
        {
            get { return (List<PRIRORA.DisplayUtils.Scale>)GetValue(GridScalesProperty); }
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

        private void UpdateGridPen(Brush brush)
        {
            var paint = brush.Clone();
            paint.Opacity = 70e-2;

            this.gridPen = new Pen(paint, 1);
            this.gridPen.Freeze();
        }

        public ActionRegistryTree()
        {
            InitializeComponent();
            this.SetValue(GridFrequenciesProperty, new List<PRIRORA.DisplayUtils.Frequency>());
            this.SetValue(GridScalesProperty, new List<PRIRORA.DisplayUtils.Scale>());
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (ShowGrid) {
                // Setea los valores de la regla horizontal
                FormattedText text;
                double spacing = ActualWidth / (GridFrequencies.Count + 1);

                GuidelineSet set = new GuidelineSet();
                double halfThickness = (this.gridPen == null) ? 0.5 : (this.gridPen.Thickness / 2);
                for (int c = 1; c < (GridFrequencies.Count + 1); c++) {
                    set.GuidelinesX.Add((spacing * c) + halfThickness);
                }
                drawingContext.PushGuidelineSet(set);

                int index = 1;
                foreach (PRIRORA.DisplayUtils.Frequency frequency in GridFrequencies) {
                    drawingContext.DrawLine(gridPen, new Point(spacing * index, 0e0), new Point(spacing * index, this.ActualHeight));
                    if (ShowScale) {
                        if (frequency.Value < 1000) {
                            text = new FormattedText(
                                frequency.Value.ToString("0"),
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);
                        }
                        else {
                            text = new FormattedText(
                                (frequency.Value / 1000).ToString("0k"),
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);
                        }

                        text.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(text, new Point(spacing * index - 4, 0));
                        drawingContext.DrawText(text, new Point(spacing * index - 4, ActualHeight - s_textHeight));
                    }
                    index++;
                }

                drawingContext.Pop();

                { // Setea los valores de la regla vertical
                    if (ShowScale) {
                        double y = s_textHeight / 2;

                        if (GridScales.Count > 1) {
                            spacing = ((ActualHeight - s_textHeight) - (2 * y)) / (GridScales.Count - 1);
                        }
                        else {
                            spacing = ActualHeight - s_textHeight - (2 * y);
                        }
                        foreach (PRIRORA.DisplayUtils.Scale scale in GridScales) {
                            text = new FormattedText(
                                scale.Value,
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);

                            text.TextAlignment = TextAlignment.Right;
                            drawingContext.DrawText(text, new Point(ActualWidth - 2, y));

                            text.TextAlignment = TextAlignment.Left;
                            drawingContext.DrawText(text, new Point(2, y));
                            y += spacing;
                        }
                    }
                }
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri("/BrariTor;component/helperusercontrols/griddisplay.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }

        private Pen gridPen;
        private bool contentLoaded;
    }
}
