/*
 * A window placed over one screen's bounds that shows a background logo and a segmented loading
 * bar, both exposed as properties that raise PropertyChanged through RemoveCondition. Each time
 * the window's size changes, the logo is chosen from the window size or the screen's aspect ratio.
 * The chosen System.Drawing bitmap is converted to a WPF BitmapImage. FormatNetwork builds the
 * loading bar once as a one-row Grid of silver rectangles, and later calls only switch rectangles
 * on or off to show a percentage. The Loaded handler reads the DPI scale factors, which stay at
 * 1.0 until then. Any bar built before Loaded therefore uses unscaled sizes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Linq;
using PRIRORA.ScreenConfigurationLib;
using Utils = PRIRORA.UtilsLib.DoubleExtensions;

namespace SystemStartSequencer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class OptionsScope : INotifyPropertyChanged
    {
        #region Trace source

        /// <summary>
        /// Logs Information events and anything more severe; the aspect ratio and repositioning
        /// messages below are logged at that level.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource( "MainWindow",
                                                                                       SourceLevels.Information );

        #endregion




        #region Fields

        private BitmapImage              backgroundImage;
        private Grid                     splashLoadingBar;
        private readonly ScreenSettings  screenSettings;
        /// <summary>
        /// Backing delegate for PropertyChanged; the custom accessors below update it without a
        /// lock.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        #endregion

        public OptionsScope(ScreenSettings screenSettings, System.Drawing.Rectangle bounds)
        {
            this.screenSettings = screenSettings;
            InitializeComponent();
            this.Left = bounds.Left;
            this.Top = bounds.Top;
            this.Width = bounds.Width;
            this.Height = bounds.Height;
            // The window is only made topmost when ProcessUtil reports a console session;
            // otherwise z-order is left to the default.
            if (ProcessUtil.IsOnAConsole)
            {
                this.Topmost = true;
            }
        }



        #region Properties

        /// <summary>
        /// Device id of the screen the window is on
        /// </summary>
        public String ScreenDeviceId
        {
            get { return this.screenSettings.DeviceId; }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Triggers whenever a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free add: combine the handler with a snapshot and publish it only if the
                // field still holds that snapshot. If another thread changed the field in the
                // meantime, the loop retries with the new value, so no concurrent subscription is
                // lost.
                System.ComponentModel.PropertyChangedEventHandler _event = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler oldEvent;
                do
                {
                    oldEvent = _event;
                    System.ComponentModel.PropertyChangedEventHandler newEvent = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine( oldEvent, value );
                    _event = System.Threading.Interlocked.CompareExchange( ref this.propertyChanged, newEvent, oldEvent );
                }
                while( (object)_event != (object)oldEvent );
            }
            remove
            {
                // Same compare-and-swap retry as add, but using Delegate.Remove; removing a
                // handler that is not subscribed leaves the list unchanged.
                System.ComponentModel.PropertyChangedEventHandler _event = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler oldEvent;
                do
                {
                    oldEvent = _event;
                    System.ComponentModel.PropertyChangedEventHandler newEvent = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove( oldEvent, value );
                    _event = System.Threading.Interlocked.CompareExchange( ref this.propertyChanged, newEvent, oldEvent );
                }
                while( (object)_event != (object)oldEvent );
            }
        }

        #endregion


        #region BackgroundImage (System.Windows.Media.Imaging.BitmapImage)
        public BitmapImage BackgroundImage
        {
            get
            {
                return this.backgroundImage;
            }
            set
            {
                // Compared by reference, so assigning the instance already held raises no
                // notification.
                if ((object)this.backgroundImage != (object)value)
                {
                    this.backgroundImage = value;
                    this.RemoveCondition("BackgroundImage");
                }
            }
        }

        #endregion

        void UpdateBackgroundImage()
        {
            System.Drawing.Bitmap image;
            // An exact 480x800 window gets the portrait asset; any other size picks HD or SD from
            // the screen's bounds, not the window's.
            if (Utils.ApproximatelyEquals(this.Width, 480) && Utils.ApproximatelyEquals(this.Height, 800))
            {
                image = global::SystemStartSequencer.Resources.PRIRORALogo_480x800;
            }
            else
            {
                var aspectRatio = ((double) this.screenSettings.Bounds.Width) / this.screenSettings.Bounds.Height;
                s_trace.TraceEvent(TraceEventType.Information, 0, String.Format("MainWindow: Aspect ratio: {0}", aspectRatio));
                // Within 0.1 of 16:9 counts as HD. For example, 1920/1080 is about 1.778 and gives
                // a difference near 0, so HD is used. 1280/800 is 1.6, which differs by about
                // 0.178, and 1024/768 is about 1.333; both fall back to SD.
                if ( Math.Abs( (double)aspectRatio - (16.0 / 9) ) < 0.1 )
                {
                    image = global::SystemStartSequencer.Resources.PRIRORALogo_HD1;
                }
                else
                {
                    image = global::SystemStartSequencer.Resources.PRIRORALogo_SD1;
                }
            }

            using (var memory = new MemoryStream())
            {
                image.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                // Rewinds the stream after Save so the decoder reads the bitmap from its first
                // byte.
                memory.Position = 0;
                var img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = memory;
                // With OnLoad, the image is fully decoded during EndInit, so it stays usable after
                // the using block disposes the stream.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.EndInit();
                this.BackgroundImage = img;
            }
        }

        #region Events

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="propName">Name of the property that has changed</param>
        protected virtual void RemoveCondition( string propName )
        {
            // Copied to a local first, so a handler removed on another thread between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.propertyChanged;
            if( handler != null )
                handler( this, new PropertyChangedEventArgs( propName ) );
        }

        #endregion



        #region SplashLoadingBar (System.Windows.Controls.Grid)
        public Grid SplashLoadingBar {
            get {
                return this.splashLoadingBar;
            }
            set {
                if ((object)this.splashLoadingBar != (object)value) {
                    this.splashLoadingBar = value;
                    this.RemoveCondition("SplashLoadingBar");
                }
            }
        }

        #endregion

        public void FormatNetwork(int percent)
        {
            // Used when the grid is first created; an existing grid keeps its first column count,
            // and that count is used instead.
            int numSquares = (int)((this.Width / 14.5) * dpiScaleX);
            // The square count comes from the window width and horizontal DPI scale, truncated.
            // For example, a width of 1920 at scale 1.0 gives 132 squares, and at scale 1.25 gives
            // 165.
            if (this.SplashLoadingBar == null)
            {
                // Create the grid once

                var loadingBarContainerGrid = new Grid();
                for (int i = 0; i < numSquares; ++i)
                {
                    loadingBarContainerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                }

                loadingBarContainerGrid.RowDefinitions.Add(new RowDefinition());

                var border = new Border();
                border.BorderThickness = new Thickness(1);
                border.BorderBrush = Brushes.Silver;
                Grid.SetRow(border, 0);
                Grid.SetColumn(border, 0);
                // Added before the rectangles and spanning every column, so it is drawn behind
                // them as a frame around the whole bar.
                Grid.SetColumnSpan(border, numSquares);
                loadingBarContainerGrid.Children.Add(border);

                for (int i = 0; i < numSquares; ++i)
                {
                    var rect = new Rectangle();
                    rect.Fill = Brushes.Silver;
                    // The number of visible squares is the percentage of the square count,
                    // truncated. For example, 50 percent of 132 shows indices 0 to 65. A value of
                    // 100 or more shows all of them, and 0 or less shows none.
                    rect.Visibility = i < (int)((percent / 100.0) * numSquares)
                        ? Visibility.Visible
                        : Visibility.Hidden;
                    Grid.SetColumn(rect, i);
                    Grid.SetRow(rect, 0);
                    // Horizontal margins differ by position: the first square has a left gap only,
                    // the last has gaps on both sides, and the middle ones have a left gap only.
                    // Most horizontal gaps are divided by dpiScaleX.
                    if (i == 0)
                    {
                        rect.Margin = new Thickness(2, 2, 0 / dpiScaleX, 2);
                    }
                    else if (i == numSquares - 1)
                    {
                        rect.Margin = new Thickness(2 / dpiScaleX, 2, 2 / dpiScaleX, 2);
                    }
                    else
                    {
                        rect.Margin = new Thickness(2 / dpiScaleX, 2, 0, 2);
                    }

                    loadingBarContainerGrid.Children.Add(rect);
                }

                // The first assignment raises PropertyChanged so a binding can pick up the new
                // grid.
                this.SplashLoadingBar = loadingBarContainerGrid;
            }
            else
            {
                // On a subsequent call, just update the rectangles' visibility.
                var loadingBarContainerGrid = this.SplashLoadingBar;
                // An existing grid keeps its own column count, even if the window width or DPI has
                // changed since it was built.
                numSquares = loadingBarContainerGrid.ColumnDefinitions.Count;

                for (int i = 0; i < numSquares; ++i)
                {
                    var i1 = i;
                    // The frame border also sits in row 0, column 0, so the match is narrowed to a
                    // Rectangle before the first one is taken.
                    var rect = loadingBarContainerGrid.Children.Cast<UIElement>()
                                                      .Where( s => Grid.GetRow( s ) == 0 &&
                                                                   Grid.GetColumn( s ) == i1 )
                                                      .FirstOrDefault( child => child is Rectangle ) as Rectangle;
                    if( rect != null )
                    {
                        rect.Visibility = i < (int)((percent / 100.0) * numSquares)
                            ? Visibility.Visible
                            : Visibility.Hidden;
                    }
                }

                // The same instance is assigned again, so the reference check in the setter raises
                // nothing; the display still updates because the rectangles themselves were
                // changed.
                this.SplashLoadingBar = loadingBarContainerGrid;
            }
        }

        public void BatchBuildPackage( int percent )
        {
            this.FormatNetwork(percent);
        }

        private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // UpdateBackgroundImage reads screenSettings.Bounds, so it is skipped when no settings
            // object was supplied.
            if( this.screenSettings != null )
            {
                this.UpdateBackgroundImage();
            }
        }

        public void SelectMenu(System.Drawing.Rectangle bounds)
        {
            // Each bound is compared with the truncated current value, and only differing values
            // are assigned. For example, a Left of 100.6 matches a bounds Left of 100 and is left
            // alone, which avoids needless layout passes.
            if( bounds.Left != (int)this.Left )
            {
                this.Left = bounds.Left;
            }
            if( bounds.Top != (int)this.Top )
            {
                this.Top = bounds.Top;
            }
            if( bounds.Width != (int)this.Width )
            {
                this.Width = bounds.Width;
            }
            if( bounds.Height != (int)this.Height )
            {
                this.Height = bounds.Height;
            }
            s_trace.TraceEvent(TraceEventType.Information, 0, String.Format("Updating window position to {0},{1}  {2},{3}", Left, Top, this.Width, this.Height ));
        }

        private double dpiScaleX = 1.0;
        private double dpiScaleY = 1.0;

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Obtain the current system DPI resolution
            var src = PresentationSource.FromVisual( this );
            // The source can be null if the window is not yet connected to a display, and the
            // scales then stay at 1.0. M11 and M22 are device pixels per unit, for example 1.25 at
            // 120 DPI.
            if( src != null && src.CompositionTarget != null )
            {
                this.dpiScaleX = src.CompositionTarget.TransformToDevice.M11;
                this.dpiScaleY = src.CompositionTarget.TransformToDevice.M22;
            }

            var loadingBarContainerGrid = (Grid) this.FindName( "LoadingBarContainerGrid" );
            if( loadingBarContainerGrid != null )
            {
                // Row 1 and row 2 heights are divided by the vertical scale and truncated, so 20
                // becomes 16 at scale 1.25. The results are absolute pixel lengths. The grid must
                // define at least three rows, or the indexer throws.
                loadingBarContainerGrid.RowDefinitions[1].Height
                    = new GridLength((int) (loadingBarContainerGrid.RowDefinitions[1].Height.Value / this.dpiScaleY));
                loadingBarContainerGrid.RowDefinitions[2].Height
                    = new GridLength((int) (loadingBarContainerGrid.RowDefinitions[2].Height.Value / this.dpiScaleY));
            }
        }
    }
}
