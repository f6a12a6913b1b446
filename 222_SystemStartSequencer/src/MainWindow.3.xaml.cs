/*
 * A splash window that shows a background logo chosen from the window size and the screen's aspect
 * ratio, plus a segmented loading bar built as a Grid of rectangles. BackgroundImage and
 * SplashLoadingBar raise PropertyChanged so that bound XAML elements pick up new values.
 * MainWindow_OnLoaded reads the DPI scale factors, and ExtractLine later uses them to size the
 * bar, so any call to ExtractLine before Loaded uses the default factor of 1.0. SizeChanged
 * regenerates the background. ExtractLine, called directly or through RebuildDialog, builds the
 * bar on its first call and afterwards only toggles which cells are visible.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.UtilsLib;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace SystemStartSequencer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MenuManager : Window, INotifyPropertyChanged
    {
        #region Private fields

        private BitmapImage _backgroundImage;
        private Grid _splashLoadingBar;
        private readonly ScreenSettings _splashScreenSettings;
        private readonly SeverityTraceSource _m_Log;
        /// <summary>
        /// Stays 1.0 until MainWindow_OnLoaded reads the device transform, so column counts and
        /// margins computed before then are unscaled.
        /// </summary>
        private double _dpiScaleFactor = 1.0;
        private double _dpiScaleFactorHeight = 1.0;

        #endregion

        public MenuManager(SeverityTraceSource log, ScreenSettings splashScreenSettings, double width, double height)
        {
            _m_Log = log;
            _splashScreenSettings = splashScreenSettings;

            InitializeComponent();

            Width = width;
            Height = height;

            // When ProcessUtil.ViewDialog is set, the window is kept above other windows.
            if (ProcessUtil.ViewDialog)
            {
                Topmost = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region INotifyPropertyProperty properties

        public BitmapImage BackgroundImage
        {
            get { return _backgroundImage; }
            set
            {
                // Assigning the same image again returns early and raises no notification.
                if (Equals(_backgroundImage, value))
                {
                    return;
                }
                _backgroundImage = value;
                NotifyPropertyChanged("BackgroundImage");
            }
        }

        /// <summary>
        /// A window of exactly 480x800 gets the portrait logo. Any other size is judged by the
        /// splash screen's bounds, not the window's: a ratio within 0.1 of 16:9 picks HD, otherwise
        /// SD. For example, 1920x1080 gives 1.778 (HD), 1680x1050 gives 1.6, off by 0.178 (SD), and
        /// 1024x768 gives 1.333 (SD).
        /// </summary>
        private void UpdateBackgroundImage()
        {
            Bitmap bitmap;   

            if (Width == 480 && Height == 800)
            {
                bitmap = AddinInfo.PRIRORALogo_480x800;
            }
            else
            {
                // calculate bitmap size
                double ratio =
                    (double)_splashScreenSettings.Bounds.Width / _splashScreenSettings.Bounds.Height;
                _m_Log.TraceEvent(TraceEventType.Information, 0, string.Format("MainWindow: Aspect ratio: {0}", ratio));

                if (Math.Abs(ratio - 1.7777777777777777) < 0.1)
                {
                    bitmap = AddinInfo.PRIRORALogo_HD1;
                }
                else
                {
                    bitmap = AddinInfo.PRIRORALogo_SD1;
                }
            }

            // The System.Drawing bitmap is turned into a WPF BitmapImage by writing it as BMP into
            // memory and decoding it again. Position must go back to 0 or the decoder would start
            // reading at the end of the stream.
            using (var mem = new MemoryStream())
            {
                bitmap.Save(mem, ImageFormat.Bmp);
                mem.Position = 0;

                var newImage = new BitmapImage();
                newImage.BeginInit();
                newImage.StreamSource = mem;
                // OnLoad decodes all pixels during EndInit, which is why the image stays usable
                // after the using block disposes the stream.
                newImage.CacheOption = BitmapCacheOption.OnLoad;
                newImage.EndInit();

                BackgroundImage = newImage;
            }
        }

        // Create the OnPropertyChanged method to raise the event
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Loading Bar

        public Grid SplashLoadingBar
        {
            get { return _splashLoadingBar; }
            set
            {
                if (Equals(_splashLoadingBar, value))
                {
                    return;
                }
                _splashLoadingBar = value;
                NotifyPropertyChanged("SplashLoadingBar");
            }
        }

        /// <summary>
        /// The cell count is Width / 14.5 times the DPI factor, truncated: 800 wide at 1.0 gives
        /// 55.17, so 55 cells; at 1.25 it gives 68.97, so 68. The filled cells are the first
        /// (int)(percent / 100 * numCols): 50 percent of 55 is 27.5, so 27 cells. Values above 100
        /// fill every cell and values at or below 0 fill none.
        /// </summary>
        public void ExtractLine(int percent)
        {
            // Dynamic loading bar
            // Calculate number of cells in loading bar by dividing the width of the loading bar
            // by the cell width (which is 14.5 without DPI scaling)
            var numCols = (int)((Width / 14.5) * _dpiScaleFactor);
            // Only the first call builds the grid. Later calls reuse it and take the cell count
            // from its columns, so later changes to Width or DPI do not change the bar's layout.
            if (_splashLoadingBar == null)
            {
                // Create LoadingBar
                var loadingBarGrid = new Grid();
                // Columns
                for (int colNum = 0; colNum < numCols; colNum++)
                {
                    var col = new ColumnDefinition();
                    loadingBarGrid.ColumnDefinitions.Add(col);
                }
              
                // one Border object has 1 pixel thickness. This used as symmetrical frame
                var rowDef = new RowDefinition();
                loadingBarGrid.RowDefinitions.Add(rowDef);
                var border = new Border
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.Silver)
                };
                Grid.SetRow(border, 0);
                Grid.SetColumn(border, 0);
                Grid.SetColumnSpan(border, numCols);
                loadingBarGrid.Children.Add(border);

                for (int colNum = 0; colNum < numCols; colNum++)
                {
                    var rectangle = new Rectangle();
                    rectangle.Fill = new SolidColorBrush(Colors.Silver);
                    // Subtracting 0f makes the division floating-point. With integer division,
                    // percent / 100 would be 0 for anything under 100 and the bar would stay
                    // empty.
                    rectangle.Visibility = colNum < (int)((percent - 0f) / 100 * numCols)
                                               ? Visibility.Visible
                                               : Visibility.Hidden;
                    Grid.SetColumn(rectangle, colNum);
                    Grid.SetRow(rectangle, 0);
                    // The gaps between cells come from each cell's left margin of 2 / DPI. The
                    // first cell keeps a full 2 on the left, 0 / _dpiScaleFactor is simply 0, and
                    // only the last cell adds a right margin.
                    if (colNum == 0)
                    {
                        rectangle.Margin = new Thickness(2, 2, 0 / _dpiScaleFactor, 2);
                    }
                    else if (colNum == numCols - 1)
                    {
                        rectangle.Margin = new Thickness(2 / _dpiScaleFactor, 2, 2 / _dpiScaleFactor, 2);
                    }
                    else
                    {
                        rectangle.Margin = new Thickness(2 / _dpiScaleFactor, 2, 0, 2);
                    }
                    
                    loadingBarGrid.Children.Add(rectangle);
                }
                // Assigning a new grid raises PropertyChanged, so the bound container shows the
                // bar.
                SplashLoadingBar = loadingBarGrid;
            }
            else
            {
                var loadingBarGrid = _splashLoadingBar;
                numCols = loadingBarGrid.ColumnDefinitions.Count;
                for (int i = 0; i < numCols; i++)
                {
                    int c = i;
                    // The border also sits in row 0, column 0, so the filter keeps only the
                    // Rectangle. First throws if a column has no rectangle.
                    var rectangle = loadingBarGrid.Children.Cast<UIElement>().Where(x => Grid.GetRow(x) == 0 && Grid.GetColumn(x) == c).First(x => x is Rectangle) as Rectangle;
                    rectangle.Visibility = i < (int)((percent - 0f) / 100 * numCols)
                                               ? Visibility.Visible
                                               : Visibility.Hidden;
                }
                // This is the same instance, so the setter's equality check returns early and
                // raises nothing. The update appears because the rectangles' Visibility was
                // changed in place.
                SplashLoadingBar = loadingBarGrid;
            }
        }

        /// <summary>
        /// Passes the percent through unchanged. The same 0–100 clamping behaviour applies.
        /// </summary>
        public void RebuildDialog(int normalizedPercent)
        {
            ExtractLine(normalizedPercent);
        }
        #endregion

        #region Evenement Handlers

        private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With null splash settings the background is never set, not even in the 480x800 case,
            // because UpdateBackgroundImage needs the bounds.
            if (_splashScreenSettings != null)
            {
                UpdateBackgroundImage();
            }
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            PresentationSource presentationSource = PresentationSource.FromVisual(this);
            // get DPI scaling factor
            if (presentationSource != null && presentationSource.CompositionTarget != null)
            {
                // M11 and M22 are the horizontal and vertical device pixels per DIP, for example
                // 1.25 at 120 DPI.
                _dpiScaleFactor = presentationSource.CompositionTarget.TransformToDevice.M11;
                _dpiScaleFactorHeight = presentationSource.CompositionTarget.TransformToDevice.M22;
            }

            // FindName returns null when no element has that name. The cast throws if the element
            // is not a Grid.
            var loadingBarContainerGrid1 = (Grid)FindName("LoadingBarContainerGrid");
            if (loadingBarContainerGrid1 != null)
            {
                // adjust progress bar row placement height
                loadingBarContainerGrid1.RowDefinitions[1].Height =
                    new GridLength((int)(loadingBarContainerGrid1.RowDefinitions[1].Height.Value / _dpiScaleFactorHeight));
                loadingBarContainerGrid1.RowDefinitions[2].Height =
                    new GridLength((int)(loadingBarContainerGrid1.RowDefinitions[2].Height.Value / _dpiScaleFactorHeight));
            }
        }
        #endregion
    }
}
