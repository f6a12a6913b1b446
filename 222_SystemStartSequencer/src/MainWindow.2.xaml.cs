/*
 * Splash window for one screen, placed over the given bounds. It shows a logo bitmap chosen by
 * window size or screen aspect ratio, and a segmented progress bar whose filled segments follow a
 * percentage. BackgroundImage and SplashLoadingBar raise PropertyChanged so that bound UI can pick
 * them up. The Loaded handler stores the device scale factors that NavigatePane uses. NavigatePane
 * builds the bar on its first call and afterwards only toggles the visibility of the existing
 * rectangles, so the segment count is fixed at that first call.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.TempestUtils;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace SystemStartSequencer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class StreamAttribute : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for BackgroundImage, filled by UpdateToolbar whenever the size changes.
        /// </summary>
        private BitmapImage m_BackgroundImage;
        /// <summary>
        /// Null until the first NavigatePane call; after that, the same Grid is reused.
        /// </summary>
        private Grid m_SplashLoadingBar;
        private readonly ScreenSettings m_ScreenSettings;
        private readonly SeverityTraceSource m_Trace;
        /// <summary>
        /// Both scales stay 1 until MainWindow_OnLoaded reads the device transform. This field
        /// receives M22, the vertical scale.
        /// </summary>
        private double m_XsplashLoadingBarScale = 1;
        /// <summary>
        /// This field receives M11, the horizontal scale, and is the one used for the segment count
        /// and margins.
        /// </summary>
        private double m_YsplashLoadingBarScale = 1;

        /// <summary>
        /// The rectangle is applied directly as WPF units, so bounds of 0,0,1920,1080 give Left 0,
        /// Top 0, Width 1920 and Height 1080.
        /// </summary>
        public StreamAttribute(SeverityTraceSource trace, ScreenSettings screen, System.Drawing.Rectangle mainWindowBounds)
        {
            m_Trace = trace;
            m_ScreenSettings = screen;
            InitializeComponent();

            this.Left = mainWindowBounds.Left;
            this.Top = mainWindowBounds.Top;
            this.Width = mainWindowBounds.Width;
            this.Height = mainWindowBounds.Height;

            if (ProcessUtil.IsOnAConsole) // useful for debugging when clicking out messes you up
            {
                // Keeps the splash above other windows only when running on a console.
                this.Topmost = true;
            }
        }

        public string ScreenDeviceId
        {
            get
            {
                return m_ScreenSettings.DeviceId;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BitmapImage BackgroundImage
        {
            get
            {
                return m_BackgroundImage;
            }
            set
            {
                // Assigning the same instance returns without raising PropertyChanged.
                if (this.m_BackgroundImage == value)
                {
                    return;
                }

                this.m_BackgroundImage = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses the logo by an exact 480x800 window size. Otherwise it uses the screen bounds
        /// aspect ratio: within 0.1 of 16:9 gives HD, else SD. Examples: 1920x1080 gives 1.778
        /// (HD), 1366x768 gives 1.779 (HD), 1280x800 gives 1.6, which is 0.178 away (SD), and
        /// 1024x768 gives 1.333 (SD).
        /// </summary>
        private void UpdateToolbar()
        {
            System.Drawing.Bitmap picture;

            // Width and Height here are logical WPF units (96 DPI base), not physical hardware pixels.
            // On a scaled display, physical resolution will differ from logical units
            // Examples: (1920/1.25=1536), (1366/1.25=1093), 
            if (this.Width ==480 && this.Height == 800)
            {
                picture = TemplateEventArgs.PRIRORALogo_480x800;
            }
            else
            {
                //  Compute aspect ratio (screen width / screen height)
                var aspect = (double)m_ScreenSettings.Bounds.Width / m_ScreenSettings.Bounds.Height;
                m_Trace.TraceEvent(TraceEventType.Information, 0, string.Format("MainWindow: Aspect ratio: {0}", aspect));

                // HACK: this is a cheezy way to round
                if (Math.Abs(aspect - (16.0 / 9)) < 0.1)
                {
                    picture = TemplateEventArgs.PRIRORALogo_HD1;
                }
                else
                {
                    picture = TemplateEventArgs.PRIRORALogo_SD1;
                }
            }

            // Converts the System.Drawing bitmap to a WPF BitmapImage through an in-memory BMP.
            // Position is reset so decoding starts at byte 0, and OnLoad decodes fully at EndInit,
            // which lets the stream be disposed when the using block ends.
            using (var memory = new MemoryStream())
            {
                picture.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                this.BackgroundImage = bitmapImage;
            }

        }

        /// <summary>
        /// CallerMemberName supplies the name of the calling property setter, for example
        /// "BackgroundImage".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Grid SplashLoadingBar
        {
            get
            {
                return m_SplashLoadingBar;
            }
            set
            {
                if (this.m_SplashLoadingBar == value)
                {
                    return;
                }

                this.m_SplashLoadingBar = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Segment count is Width / 14.5 times the horizontal scale, truncated. For example, Width
        /// 1920 at scale 1 gives 132.4, so 132 segments. The filled count is (int)(percent / 100 *
        /// count), so 50% fills 66 and 100% fills all. If this runs before Loaded, the scale is
        /// still 1 and that count is kept.
        /// </summary>
        public void NavigatePane(int percentComplete)
        {
            int NUM_RECT = (int)(this.Width / 14.5 * m_YsplashLoadingBarScale);
            if (this.m_SplashLoadingBar == null)
            {
                var loadingBar = new Grid();

                for (var i = 0; i < NUM_RECT; i++)
                {
                    loadingBar.ColumnDefinitions.Add(new ColumnDefinition());
                }

                loadingBar.RowDefinitions.Add(new RowDefinition());

                // A silver border spanning every column is added first, so it sits behind the
                // rectangles as the bar outline.
                var border = new Border();
                border.BorderThickness = new Thickness(1);
                border.BorderBrush = Brushes.Silver;
                Grid.SetRow(border, 0);
                Grid.SetColumn(border, 0);
                Grid.SetColumnSpan(border, NUM_RECT);
                loadingBar.Children.Add(border);


                for (var j = 0; j < NUM_RECT; j++)
                {
                    var rectangle = new Rectangle();
                    rectangle.Fill = Brushes.Silver;
                    // A segment is visible when its index is below the filled count; 0% hides
                    // every segment.
                    rectangle.Visibility = j < (int)(percentComplete / 100.0f * NUM_RECT) ? Visibility.Visible : Visibility.Hidden;
                    Grid.SetColumn(rectangle, j);
                    Grid.SetRow(rectangle, 0);
                    // The first segment has no right margin, the last has left and right gaps, and
                    // the rest have only a left gap. Horizontal gaps are divided by the scale, so
                    // 2 at 1.25 becomes 1.6.
                    if (j == 0)
                    {
                        rectangle.Margin = new Thickness(2, 2, 0 / m_YsplashLoadingBarScale, 2);
                    }
                    else if (j == NUM_RECT - 1)
                    {
                        rectangle.Margin = new Thickness(2 / m_YsplashLoadingBarScale, 2, 2 / m_YsplashLoadingBarScale, 2);
                    }
                    else
                    {
                        rectangle.Margin = new Thickness(2 / m_YsplashLoadingBarScale, 2, 0, 2);
                    }

                    loadingBar.Children.Add(rectangle);
                }

                this.SplashLoadingBar = loadingBar;
            }
            else
            {
                var loadingBar = this.m_SplashLoadingBar;
                // The count is read back from the existing grid, so later Width changes do not
                // alter the number of segments.
                NUM_RECT = loadingBar.ColumnDefinitions.Count;

                // The border also occupies row 0, column 0, so First(r is Rectangle) skips it.
                // First throws if a column has no rectangle.
                for (var col = 0; col < NUM_RECT; ++col)
                {
                    // Find the rectangle in the Grid at the right column; the border also sits in column 0
                    // We need to use Cast here because the type returned by the children is UIElement, not Rectangle
                    ((Rectangle)loadingBar.Children.Cast<UIElement>().Where(r => Grid.GetRow(r) == 0 && Grid.GetColumn(r) == col).First(r => r is Rectangle))
                    .Visibility = col < (int)(percentComplete / 100.0f * NUM_RECT) ? Visibility.Visible : Visibility.Hidden;
                }

                // This is the same instance, so the setter returns early; the visible change comes
                // from the rectangles' own Visibility.
                this.SplashLoadingBar = loadingBar;
            }

        }

        /// <summary>
        /// Delegates directly to NavigatePane with the same percentage.
        /// </summary>
        public void InsertProject(int percentComplete)
        {
            this.NavigatePane(percentComplete);
        }

        /// <summary>
        /// The logo is rebuilt on every size change, but only once screen settings exist.
        /// </summary>
        private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.m_ScreenSettings != null)
            {
                this.UpdateToolbar();
            }
        }

        /// <summary>
        /// Reads the device transform, for example 1.25 on 125% scaling. Rows 1 and 2 of
        /// LoadingBarContainerGrid are divided by the vertical scale and truncated, so 20 becomes
        /// 16. This requires the grid to define at least three rows.
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                m_YsplashLoadingBarScale = source.CompositionTarget.TransformToDevice.M11;
                m_XsplashLoadingBarScale = source.CompositionTarget.TransformToDevice.M22;
            }

            // See https://stackoverflow.com/questions/14959380/border-thickness-scaled-when-navigating-to-page-that-uses-brush
            var old = this.FindName("LoadingBarContainerGrid") as Grid;
            if (old != null)
            {
                old.RowDefinitions[1].Height = new GridLength((int)(old.RowDefinitions[1].Height.Value / m_XsplashLoadingBarScale));
                old.RowDefinitions[2].Height = new GridLength((int)(old.RowDefinitions[2].Height.Value / m_XsplashLoadingBarScale));
            }
        }

        // Check if the window needs to be updated to the size of the physical screen
        public void TestProject(System.Drawing.Rectangle bounds)
        {
            // Each edge is compared with the truncated current value and assigned only when it
            // differs. The trace then logs the resulting position and size.
            if (bounds.Left != (int)this.Left) this.Left = bounds.Left;
            if (bounds.Top != (int)this.Top) this.Top = bounds.Top;
            if (bounds.Width != (int)this.Width) this.Width = bounds.Width;
            if (bounds.Height != (int)this.Height) this.Height = bounds.Height;
            m_Trace.TraceEvent(TraceEventType.Information, 0, string.Format("Updating window position to {0},{1}  {2},{3}", Left, Top, Width, Height));
        }
    }
}
