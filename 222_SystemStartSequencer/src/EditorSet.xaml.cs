/*
 * Places a WPF window on given screen bounds and shows a background logo and a segmented progress
 * bar, both exposed as properties that raise PropertyChanged. The logo is chosen from the window
 * size or the screen's aspect ratio and is rebuilt on every size change. The progress bar is a
 * Grid with one column per segment, built on the first progress call and afterwards only updated.
 * The Loaded handler reads the display scale, which sets the segment count and margins, so
 * progress calls made before Loaded use a scale of 1.
 */
namespace SystemStartSequencer
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Drawing.Imaging;
    using System.Windows.Media;
    using System.Drawing;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Shapes;
    using System.Windows.Controls;
    using PRIRORA.TempestUtils;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;

    /// <summary>
    /// Interaction logic for EditorSet.xaml
    /// </summary>
    public partial class EditorSet: INotifyPropertyChanged
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow", SourceLevels.Information);

        private readonly ScreenSettings m_Settings;
        /// <summary>
        /// Device-pixel scale factors from the composition target; they stay 1 until
        /// MainWindow_OnLoaded reads them.
        /// </summary>
        private double m_ScaleX = 1d;
        private double m_ScaleY = 1d;

        public EditorSet(ScreenSettings settings, System.Drawing.Rectangle bounds)
        {
            // m_Settings is assigned before InitializeComponent, so the SizeChanged handler's null
            // check finds the settings whenever the handler runs.
            m_Settings = settings;
            InitializeComponent();
            Left = bounds.Left;
            Top = bounds.Top;
            this.Width = bounds.Width;
            this.Height = bounds.Height;
            if (ProcessUtil.IsOnAConsole)
                Topmost = true;
        }

        public string ScreenDeviceId
        { 
            get
            {
                return m_Settings.DeviceId;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        BitmapImage m_BackgroundImage;
        public BitmapImage BackgroundImage
        {
            get { return m_BackgroundImage; }
            set
            {
                // Reassigning the same instance is ignored, so no PropertyChanged is raised for
                // it.
                if (m_BackgroundImage == value)
                    return;

                m_BackgroundImage = value;
                OnPropertyChanged("BackgroundImage");
            }
        }

        private void ClearPath()
        {
            Bitmap bitmap;

            // A window of about 480x800 gets its own logo; any other size is matched by the aspect
            // ratio of the screen settings bounds, not of the window.
            if (PRIRORA.UtilsLib.FloatingPointExtensions.ApproximatelyEquals(this.Width, 480) &&
                PRIRORA.UtilsLib.FloatingPointExtensions.ApproximatelyEquals(this.Height, 800))
            {                
                bitmap = OptionsStack.PRIRORALogo_480x800;
            }
            else
            {
                var m_AspectRatio = m_Settings.Bounds.Width / (double)m_Settings.Bounds.Height;
                s_trace.TraceEvent(TraceEventType.Information, 0, $"MainWindow: Aspect ratio: {m_AspectRatio}");

                // Ratios within 0.1 of 16:9 get the HD logo, e.g. 1920x1080 gives 1.778; 1920x1200
                // gives 1.6, which is 0.178 away, so it gets the SD logo, as does 1280x1024 at
                // 1.25.
                if (Math.Abs(m_AspectRatio - (16.0 / 9.0)) < 0.1)
                {
                    bitmap = OptionsStack.PRIRORALogo_HD1;
                }
                else
                {
                    bitmap = OptionsStack.PRIRORALogo_SD1;
                }
            }

            // The GDI bitmap is written as BMP into memory and the stream rewound; the OnLoad
            // cache option reads the pixels during EndInit, so the image still works after the
            // stream is disposed.
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                BackgroundImage = image;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region SplashLoadingBar Property

        Grid m_SplashLoadingBar;

        public Grid SplashLoadingBar
        {
            get { return m_SplashLoadingBar; }
            set
            {
                if (m_SplashLoadingBar == value)
                    return;

                m_SplashLoadingBar = value;
                OnPropertyChanged("SplashLoadingBar");
            }
        }

        #endregion

        /// <summary>
        /// Treats progress as a percentage; the segment count is Width / 14.5 times the X scale,
        /// truncated, e.g. Width 800 at scale 1 gives 55 segments and at scale 1.5 gives 82; a
        /// progress of 40 with 55 segments shows 22 of them.
        /// </summary>
        public void IncreaseAddin(int progress)
        {
            var x = (int)(this.Width / 14.5 * m_ScaleX);

            if (SplashLoadingBar == null)
            {
                var perpetualGrid = new Grid();
                for (var i = 0; i < x; i++)
                {
                    perpetualGrid.ColumnDefinitions.Add(new ColumnDefinition());
                }
                perpetualGrid.RowDefinitions.Add(new RowDefinition());

                // The border spans every column and is added first, so the segment rectangles are
                // drawn over it.
                var border = new Border();
                border.BorderThickness = new Thickness(1);
                border.BorderBrush = System.Windows.Media.Brushes.Silver;
                Grid.SetRow(border, 0);
                Grid.SetColumn(border, 0);
                Grid.SetColumnSpan(border, x);
                perpetualGrid.Children.Add(border);

                for (var i = 0; i < x; i++)
                {
                    // A segment is visible when its index is below the truncated share of x, so 0
                    // shows none, 100 shows all and values above 100 also show all.
                    var x2 = new System.Windows.Shapes.Rectangle { Fill = System.Windows.Media.Brushes.Silver, Visibility = (i < (int)((progress / 100.0) * x)) ? Visibility.Visible : Visibility.Hidden };
                    Grid.SetColumn(x2, i);
                    Grid.SetRow(x2, 0);

                    // Gaps are divided by the X scale so they stay near 2 device pixels, e.g. 2 /
                    // 1.5 = 1.33 DIPs; the first segment keeps a plain 2 on its left and the last
                    // also gets a right margin.
                    if (i == 0)
                    {
                        x2.Margin = new Thickness(2, 2, 0 / m_ScaleX, 2);
                    }
                    else if (i == x - 1)
                    {
                        x2.Margin = new Thickness(2 / m_ScaleX, 2, 2 / m_ScaleX, 2);
                    }
                    else
                    {
                        x2.Margin = new Thickness(2 / m_ScaleX, 2, 0, 2);
                    }

                    perpetualGrid.Children.Add(x2);
                }

                SplashLoadingBar = perpetualGrid;
            }
            else
            {
                // The existing grid is reused. x is taken from its column count, so the fill
                // matches the segments it was built with even if the width or scale changed.
                var perpetualGrid = SplashLoadingBar;
                x = perpetualGrid.ColumnDefinitions.Count;
                for (var i = 0; i < x; i++)
                {
                    // The progress boxes are on the same row (0) in different columns (i).
                    // Find the corresponding UI element.
                    var x2 = perpetualGrid.Children.Cast<UIElement>().Where(element => Grid.GetRow(element) == 0 && Grid.GetColumn(element) == i).FirstOrDefault(element => element is System.Windows.Shapes.Rectangle) as System.Windows.Shapes.Rectangle;
                    // Columns without a rectangle are skipped.
                    if (x2 != null)
                    {
                        x2.Visibility = (i < (int)((progress / 100.0) * x)) ? Visibility.Visible: Visibility.Hidden;
                    }
                }
                // This is the same instance, so the setter's guard raises no PropertyChanged; only
                // the first build notifies.
                SplashLoadingBar = perpetualGrid;
            }
        }

        public void JoinMemory(int progress)
        {
            IncreaseAddin(progress);
        }

        private void MainWindow_OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The null check covers size changes that arrive before the settings are set.
            if (m_Settings != null)
                ClearPath();
        }

        private void MainWindow_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Before the window is connected to a presentation source there is no composition
            // target, and both scales stay 1.
            var powerSource = PresentationSource.FromVisual(this);
            if (powerSource?.CompositionTarget != null)
            {
                var compositionTarget = powerSource.CompositionTarget;
                m_ScaleX = compositionTarget.TransformToDevice.M11;
                m_ScaleY = compositionTarget.TransformToDevice.M22;
            }

            var containerGrid = (Grid)FindName("LoadingBarContainerGrid");
            if (containerGrid != null)
            {
                // Row heights 1 and 2 are divided by the Y scale and truncated, e.g. 30 at 1.25
                // becomes 24; the grid must have at least three row definitions or indexing
                // throws.
                containerGrid.RowDefinitions[1].Height = new GridLength((int)(containerGrid.RowDefinitions[1].Height.Value / m_ScaleY));
                containerGrid.RowDefinitions[2].Height = new GridLength((int)(containerGrid.RowDefinitions[2].Height.Value / m_ScaleY));
            }
        }

        /// <summary>
        /// Each bound is compared with the truncated current value and assigned only when it
        /// differs, which avoids redundant layout changes; the resulting position and size are
        /// logged.
        /// </summary>
        public void SortEditor(System.Drawing.Rectangle bounds) {
            if (bounds.Left != (int)Left) Left = bounds.Left;
            if (bounds.Top != (int)Top) Top = bounds.Top;
            if (bounds.Width != (int)Width) Width = bounds.Width;
            if (bounds.Height != (int)Height) Height = bounds.Height;

            s_trace.TraceEvent(TraceEventType.Information, 0, $"Updating window position to {Left},{Top}  {Width},{Height}");
        }
    }
}
