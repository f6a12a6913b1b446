/*
 * A WPF window placed over given bounds on one screen, showing a logo behind a segmented progress
 * bar. BackgroundImage and SplashLoadingBar raise PropertyChanged so bound elements can display
 * them. CopyTemplate picks and loads the logo when the size changes, and the Loaded handler reads
 * the DPI scale that ShowDeployment uses to size and space its segments. ShowDeployment builds the
 * bar grid on its first call, and later calls only show or hide its segments. The scale stays 1
 * until Loaded runs, so a bar first built before then gets the unscaled segment count for good.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using PRIRORA.Contracts;
using PRIRORA.NetworkLib;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;


namespace SystemStartSequencer
{
    /// <summary>
    /// Interaction logic for ActionScope.xaml
    /// </summary>
    public partial class ActionScope : Window, INotifyPropertyChanged
    {
        private BitmapImage _backgroundImage;
        private Grid _splashLoadingBar;
        /// <summary>
        /// Supplies DeviceId and Bounds; the size handler skips logo selection when this is null,
        /// but ScreenDeviceId reads it unguarded.
        /// </summary>
        private readonly ScreenSettings _targetScreen;
        private readonly SeverityTraceSource _trace;
        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Device-pixel scale factors, 1 until the Loaded handler reads the window's device
        /// transform.
        /// </summary>
        private double _currentDpiScaleX = 1;
        private double _currentDpiScaleY = 1;

        /// <summary>
        /// Position and size come straight from bounds after InitializeComponent, and the window is
        /// kept topmost only when ProcessUtil reports running on a console.
        /// </summary>
        public ActionScope(SeverityTraceSource trace, ScreenSettings targetScreen, System.Drawing.Rectangle bounds)
        {
            _trace = trace;
            _targetScreen = targetScreen;
            InitializeComponent();

            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;

            if (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole)
            {
                Topmost = true;
            }
        }
        public string ScreenDeviceId
        {
            get { return this._targetScreen.DeviceId; }
        }

        /// <summary>
        /// Gets or sets the BackgroundImage property.
        /// This observable property holds the logo shown behind the loading bar.
        /// </summary>
        public BitmapImage BackgroundImage
        {
            get { return this._backgroundImage; }
            set
            {
                // Reference comparison, so assigning the same instance again raises no
                // PropertyChanged.
                if (this._backgroundImage == value)
                {
                    return;
                }
                this._backgroundImage = value;
                OnPropertyChanged("BackgroundImage");
            }
        }

        /// <summary>
        /// Picks the logo matching the window size or screen aspect ratio and sets it as background image.
        /// </summary>
        private void CopyTemplate()
        {
            System.Drawing.Bitmap logo;
            // Only an exact 480x800 window gets the portrait logo, and every other case tests the
            // target screen's bounds rather than the window. For example, 1920x1080 gives 1.777,
            // within 0.1 of 16/9, so HD; 1024x768 gives 1.333, so SD; a zero height gives Infinity
            // or NaN, which fails the test, so SD.
            if (Width == 480 && Height == 800)
            {
                logo = StreamSite.PRIRORALogo_480x800;
            }
            else
            {
                double aspectRatio = (double)_targetScreen.Bounds.Width / (double)_targetScreen.Bounds.Height;
                this._trace.TraceEvent(TraceEventType.Information, 0, String.Format("MainWindow: Aspect ratio: {0}", aspectRatio));
                if (Math.Abs(aspectRatio - 16.0 / 9.0) < 0.1)
                {
                    logo = StreamSite.PRIRORALogo_HD1;
                }
                else
                {
                    logo = StreamSite.PRIRORALogo_SD1;
                }
            }

            // The bitmap is re-encoded as BMP in memory, and Position is reset because Save leaves
            // it at the end. OnLoad makes EndInit read the whole stream, so the image stays usable
            // after the using block disposes it.
            using (MemoryStream stream = new MemoryStream())
            {
                logo.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                BackgroundImage = image;
            }
        }

        /// <summary>Raises the <see cref="PropertyChanged"/> event.</summary>
        /// <param name="propertyName">The name of the property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed between the null test and the call cannot
            // leave a null delegate.
            var ev = this.PropertyChanged;
            if (ev != null)
            {
                ev(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gets or sets the SplashLoadingBar property.
        /// This observable property shows an animated loading progress bar.
        /// </summary>
        public Grid SplashLoadingBar
        {
            get { return this._splashLoadingBar; }
            set
            {
                if (this._splashLoadingBar == value)
                {
                    return;
                }
                this._splashLoadingBar = value;
                OnPropertyChanged("SplashLoadingBar");
            }
        }

        /// <summary>
        /// Shows the loading progress bar on the splash screen
        /// </summary>
        /// <param name="progress"></param>
        public void ShowDeployment(int progress)
        {
            // One segment per 14.5 units of width in device pixels: a width of 800 gives 55
            // columns at scale 1 and 82 at scale 1.5.
            int cols = (int)(Width / 14.5 * _currentDpiScaleX);
            if (_splashLoadingBar == null)
            {
                // Create the initial render
                Grid loadingBarGrid = new Grid();
                for (int index = 0; index < cols; index++)
                {
                    loadingBarGrid.ColumnDefinitions.Add(new ColumnDefinition());
                }
                loadingBarGrid.RowDefinitions.Add(new RowDefinition());

                // A single silver border spans every column to outline the whole bar.
                Border loadingControl = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.Silver };
                Grid.SetRow(loadingControl, 0);
                Grid.SetColumn(loadingControl, 0);
                Grid.SetColumnSpan(loadingControl, cols);

                loadingBarGrid.Children.Add(loadingControl);

                for (int index = 0; index < cols; index++)
                {
                    Rectangle rect = new Rectangle { Fill = Brushes.Silver };
                    // The visible count is (int)(progress / 100 * cols): 50 with 55 columns gives
                    // 27.5, so segments 0 to 26 show. Values over 100 show all and negative values
                    // show none. Hidden keeps each cell's space so the bar does not shift.
                    if ((int)(0.0F + progress / 100.0F * cols) > index)
                    {
                        rect.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        rect.Visibility = Visibility.Hidden;
                    }
                    Grid.SetColumn(rect, index);
                    Grid.SetRow(rect, 0);

                    // want left and right edge pixels to be double height black (to blend in with background) and gray pill middle a single height
                    if (index == 0)
                    {
                        // Side gaps of 2 / scale units equal 2 device pixels. The first segment
                        // instead gets an unscaled left margin, and only the last also gets a
                        // right gap.
                        rect.Margin = new Thickness(2, 2, 0 / _currentDpiScaleX, 2);
                    }
                    else if (index == cols - 1)
                    {
                        rect.Margin = new Thickness(2 / _currentDpiScaleX, 2, 2 / _currentDpiScaleX, 2);
                    }
                    else
                    {
                        rect.Margin = new Thickness(2 / _currentDpiScaleX, 2, 0, 2);
                    }

                    loadingBarGrid.Children.Add(rect);
                }
                // Assigning a new grid raises PropertyChanged, which is what puts the bar on
                // screen.
                SplashLoadingBar = loadingBarGrid;
            }
            else
            {
                // Update the existing render
                Grid r = this._splashLoadingBar;
                // The count is taken from the existing grid, so later changes to Width or DPI
                // never change the number of segments.
                cols = r.ColumnDefinitions.Count;

                for (int index = 0; index < cols; index++)
                {
                    // The border also sits in row 0, column 0, so the predicate on First is what
                    // picks the rectangle; First throws if a cell holds none.
                    var rect = r.Children.Cast<UIElement>().Where(el => Grid.GetRow(el) == 0 && Grid.GetColumn(el) == index).First(el => el is Rectangle) as Rectangle;
                    if (rect != null)
                    {
                        if (index < (int)(0.0F + progress / 100.0F * cols))
                        {
                            rect.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            rect.Visibility = Visibility.Hidden;
                        }
                    }

                }
                // This is the same instance, so the setter returns without an event. The
                // visibility changes show directly because the grid is already displayed.
                SplashLoadingBar = r;
            }
        }

        /// <summary>
        /// Updates the progress bar
        /// </summary>
        /// <param name="progress"></param>
        public void BuildBuilder(int progress)
        {
            // Forwards to ShowDeployment with the same progress value.
            this.ShowDeployment(progress);
        }
        private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._targetScreen != null)
            {
                CopyTemplate();
            }
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // M11 and M22 of TransformToDevice are the horizontal and vertical device scale, for
            // example 1.25 at 120 DPI. The source is null until the window is presented, leaving
            // the scale at 1.
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget != null)
            {
                _currentDpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                _currentDpiScaleY = source.CompositionTarget.TransformToDevice.M22;
            }

            // Scale the second and third rows of the progress bar container to the physical resolution.
            Grid pbc = (Grid) FindName("LoadingBarContainerGrid");
            if (pbc != null)
            {
                // Divides rows 1 and 2 by the vertical scale and truncates, so 10 at 1.5 becomes 6
                // as a pixel-unit length. The grid must have at least three rows.
                pbc.RowDefinitions[1].Height = new GridLength((int) (pbc.RowDefinitions[1].Height.Value / _currentDpiScaleY));
                pbc.RowDefinitions[2].Height = new GridLength((int)(pbc.RowDefinitions[2].Height.Value / _currentDpiScaleY));
            }
        }

        /// <summary>
        /// Moves the window to the specified screen bounds.
        /// </summary>
        /// <param name="screen"></param>
        public void ReduceComponent(System.Drawing.Rectangle screen)
        {

            // Each bound is compared with the truncated current value, so only whole-unit
            // differences cause a property to be set.
            if (screen.Left != (int)this.Left)
            {
                this.Left = screen.Left;
            }
            if (screen.Top != (int)this.Top)
            {
                this.Top = screen.Top;
            }
            if (screen.Width != (int)this.Width)
            {
                this.Width = screen.Width;
            }
            if (screen.Height != (int)this.Height)
            {
                this.Height = screen.Height;
            }
            this._trace.TraceEvent(TraceEventType.Information, 0, String.Format("Updating window position to {0},{1}  {2},{3}", Left, Top, Width, Height));
        }
    }
}
