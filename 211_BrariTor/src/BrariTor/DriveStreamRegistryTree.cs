namespace BrariTor
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using PRIRORA.Assigner;
    using PRIRORA.Assigner.Meters;
    using PRIRORA.MeterSlots;
    using PRIRORA.DisplayUtils;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Globalization;
    using PRIRORA.NetworkTypes;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Markup;

    internal class DriveStreamRegistryTree : UserControl, IComponentConnector
    {
        public static readonly DependencyProperty GridColorProperty =
            DependencyProperty.Register("GridColor", typeof(Brush), typeof(DriveStreamRegistryTree),
            new PropertyMetadata(Brushes.Transparent, new PropertyChangedCallback(OnGridColorPropertyChanged)));

        public static readonly DependencyProperty EQThumbSizeProperty =
            DependencyProperty.Register("EQThumbSize", typeof(int), typeof(DriveStreamRegistryTree), new PropertyMetadata(22));

        public static readonly DependencyProperty GridFrequenciesProperty =
            DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(DriveStreamRegistryTree));

        public static readonly DependencyProperty ShowGridProperty = 
            DependencyProperty.Register("ShowGrid", typeof(bool), typeof(DriveStreamRegistryTree), 
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowScaleProperty =
            DependencyProperty.Register("ShowScale", typeof(bool), typeof(DriveStreamRegistryTree), 
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private void UpdateGridPen(Brush brush)
        {
            this.gridPen = new Pen(brush, 1);
            this.gridPen.Freeze();
            auxiliaryPen = new Pen(brush, 1);
            auxiliaryPen.Freeze();
        }

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((DriveStreamRegistryTree)source).UpdateGridPen((Brush)e.NewValue);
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

        public DriveStreamRegistryTree()
        {
            InitializeComponent();
            this.SetValue(GridFrequenciesProperty, new List<Frequency>());
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (ShowGrid) {
                // Setea los valores de la regla horizontal
                double spacing = (this.ActualWidth - EQThumbSize) / 11.0; int index = 1;
                double x;
                double margin = EQThumbSize / 2; double yCenter = (this.ActualHeight) / 2;
                FormattedText text;

                dc.DrawLine(gridPen, new Point(margin, this.ActualHeight / 2), new Point(this.ActualWidth - margin, this.ActualHeight / 2));
                foreach (Frequency frequency in GridFrequencies) {
                    x = spacing * index; index++;
                    dc.DrawLine(gridPen, new Point(x + margin, margin), new Point(x + margin, this.ActualHeight - margin));

                    if (ShowScale) {
                        if (frequency.Value < 1000) {
                            text = new FormattedText(
                            frequency.Value.ToString(),
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        } else {
                            text = new FormattedText(
                            (frequency.Value / 1000).ToString("0 K"),
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);
                        }

                        text.TextAlignment = TextAlignment.Right;
                        dc.DrawText(text, new Point(x + margin, margin - 10));
                        dc.DrawText(text, new Point(x + margin, this.ActualHeight - margin));
                    }
                }

                { // Setea los valores de la regla vertical
                    if (ShowScale) {
                        spacing = (this.ActualHeight - margin) / 40.0;
                        for (double i = 2; i <= 20; i += 2) {
                            text = new FormattedText(
                                (i).ToString(),
                                CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor);

                            text.TextAlignment = TextAlignment.Right;
                            dc.DrawText(text, new Point(margin, yCenter - (i * spacing)));
                            dc.DrawText(text, new Point(margin, yCenter + (i * spacing) - text.Height));

                            text.TextAlignment = TextAlignment.Left;
                            dc.DrawText(text, new Point(this.ActualWidth - margin, yCenter - (i * spacing)));
                            dc.DrawText(text, new Point(this.ActualWidth - margin, yCenter + (i * spacing) - text.Height));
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
            Uri resourceLocator = new Uri("/BrariTor;component/helperusercontrols/eqgriddisplay.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            contentLoaded = true;
        }

        private bool contentLoaded = false;
        private Pen gridPen;
        private Pen auxiliaryPen;
    }
}
