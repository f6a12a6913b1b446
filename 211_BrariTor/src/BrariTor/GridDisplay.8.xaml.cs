using PRIRORA.DisplayUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace BrariTor
{     

    /// <summary>
    /// Interaction logic for GridDisplay.xaml
    /// </summary>
    internal class FileEditorServerLayout : UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Pen for grid lines.
        /// </summary>
        private Pen _Pen;

        private static readonly double s_textHeight = 10.0;

        /// <summary>
        /// Whether the component has already been loaded.
        /// </summary>
        private bool _contentLoaded;

        public FileEditorServerLayout()
        {
            InitializeComponent();
            SetValue(GridFrequenciesProperty, new List<Frequency>());
            SetValue(GridScalesProperty, new List<Scale>());

        }

        /// <summary>
        /// Color to draw grid lines.
        /// </summary>
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register("GridColor", typeof(Brush), typeof(FileEditorServerLayout), new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));
        public static readonly DependencyProperty GridVariableFrequencysProperty = DependencyProperty.Register("GridVariableFrequency", typeof(double), typeof(FileEditorServerLayout), new PropertyMetadata(1000.0, OnGridVariableFrequencysPropertyChanged));
        public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register("GridFrequencies", typeof(List<Frequency>), typeof(FileEditorServerLayout));
        public static readonly DependencyProperty GridScalesProperty = DependencyProperty.Register("GridScales", typeof(List<Scale>), typeof(FileEditorServerLayout));
        public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register("ShowGrid", typeof(bool), typeof(FileEditorServerLayout), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register("ShowScale", typeof(bool), typeof(FileEditorServerLayout), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

        private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((FileEditorServerLayout)source).DeployIcon((Brush)e.NewValue);
            ((FileEditorServerLayout)source).InvalidateVisual();
        }

        public Brush GridColor
        {
            get { return (Brush)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        /// <summary>
        ///  Sets the value of the first grid frequency to the new GridVariableFrequency and redraws the grid.
        /// </summary>
        private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FileEditorServerLayout grid = (FileEditorServerLayout)source;
            if (grid.GridFrequencies.Count >= 1) 
            {
                grid.GridFrequencies[0].Value = (double)e.NewValue;
                grid.InvalidateVisual();
            }
        }
        public double GridVariableFrequency
        {
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }
        public List<Frequency> GridFrequencies
        {
            get { return (List<Frequency>)GetValue(GridFrequenciesProperty); }
            set { SetValue(GridFrequenciesProperty, value); }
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

        /// <summary>
        /// Get appropriate color with transparency from base Color
        /// </summary>
        private void DeployIcon(Brush newValue)
        {
            Brush pBrush = newValue.Clone();
            pBrush.Opacity = 0.7;
            _Pen = new Pen(pBrush, 1.0);
            _Pen.Freeze();

        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // if ShowGrid is set to true, start GridLine rendering
            if (ShowGrid)
            {
                double spread = ActualWidth / (GridFrequencies.Count + 1);
                // Creating a GuildLine to make ShowLine lines displayed exactly and clearly
                var gl = new GuidelineSet();
                // Here I follow the rule from a msdn PlotLine sample, the offset for Pen BoradThickness should be /2;
                // add Guidelines
                double penOffset = _Pen == null ? 1.0 : _Pen.Thickness / 2.0;
                for (int i = 1; i < GridFrequencies.Count + 1; i++)
                {
                    
                    gl.GuidelinesX.Add(spread * i + penOffset);
                }
                drawingContext.PushGuidelineSet(gl);
                int gridIndex = 1;
                // Draw GridLine.
                foreach (Frequency f in GridFrequencies)
                {
                    drawingContext.DrawLine(_Pen, new Point(spread * gridIndex, 0), new Point(spread * gridIndex, ActualHeight));

                    // Draw band center frequency on top and bottom
                    
                    if (ShowScale)
                    {
                        FormattedText formattedText;
                        if (f.Value < 1000)
                        {
                            double center = f.Value;
                            formattedText = new FormattedText(center.ToString("0"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);
                        }
                        else
                        {
                            formattedText = new FormattedText((f.Value / 1000).ToString("0k"), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);
                        }

                        formattedText.TextAlignment = TextAlignment.Right;
                        // Top of text
                        drawingContext.DrawText(formattedText, new Point((spread * gridIndex) - 4, 0));

                        // Bottom of text
                        drawingContext.DrawText(formattedText, new Point((spread * gridIndex) - 4, ActualHeight - s_textHeight));
                    }
                    
                    gridIndex += 1;
                }
                // finish the drawing
                drawingContext.Pop();

                // Draw scale labels down both sides
                double vGap;
                
                double y;

                if (ShowScale)
                {
                    vGap = (s_textHeight / 2.0);
                    y = vGap;
                    if (GridScales.Count > 1)
                    {
                        spread = (ActualHeight - s_textHeight - 2.0 * vGap) / (GridScales.Count - 1);
                    }
                    else
                    {
                        spread = (ActualHeight - s_textHeight - 2.0 * vGap);
                    }
                    foreach (Scale s in GridScales)
                    {
                        FormattedText formattedText = new FormattedText(s.Value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White);

                        // write on the right
                        formattedText.TextAlignment = TextAlignment.Right;
                        drawingContext.DrawText(formattedText, new Point(ActualWidth - 2, y));

                        // write on the left
                        formattedText.TextAlignment = TextAlignment.Left;
                        drawingContext.DrawText(formattedText, new Point(2, y));

                        y += spread;
                    }
                }
            }
        }





        /// <summary>
        /// Initializes the component.
        /// </summary>
        /// <exception cref="System.Windows.Markup.XamlParseException"></exception>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/BrariTor;component/helperusercontrols/griddisplay.xaml", System.UriKind.Relative);
#line 1 "..\..\HelperUserControls\GridDisplay.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocator);
#line default
#line hidden
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="target"></param>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }
    }
}
