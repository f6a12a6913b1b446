using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.TempestUtils;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;

namespace SystemStartSequencer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class AspectEditor : Window, INotifyPropertyChanged
    {
        private BitmapImage m_BackgroundImage;
        private Grid m_SplashLoadingBar;
        private ScreenSettings m_ScreenSettings;
        private SeverityTraceSource m_Logger;
        private double m_ScreenWidthRatio = 1d;
        private double m_ScreenHeightRatio = 1d;

        /// <summary>Interaction logic for MainWindow.xaml</summary>
        public AspectEditor( SeverityTraceSource traceSource, ScreenSettings screenSettings, System.Drawing.Rectangle envelopeBounds )
        {
            m_Logger         = traceSource;
            m_ScreenSettings = screenSettings;

            InitializeComponent();

            // Set the window size and position afer .InitializeComponent( ) to avoid overwrites
            Left = envelopeBounds.Left;
            Top  = envelopeBounds.Top;
            Width  = envelopeBounds.Width;
            Height = envelopeBounds.Height;

            // Topmost is set only when running on a console. Otherwise the splash keeps normal
            // window stacking.
            if ( !ProcessUtil.IsOnAConsole )
            {
                return;
            }
            Topmost = true;
        }

        /// <summary>Gets the device id of the screen.</summary>
        public string ScreenDeviceId => m_ScreenSettings.DeviceId;
        
        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The background image for the window
        /// </summary>
        public BitmapImage BackgroundImage
        {
            get => m_BackgroundImage;
            set
            {
                // This is a reference comparison. Assigning the same image instance raises no
                // PropertyChanged.
                if ( m_BackgroundImage == value )
                {
                    return;
                }
                m_BackgroundImage = value;
                RaisePropertyChanged("BackgroundImage");
            }
        }

        /// <summary>
        /// Picks the logo from the window or screen shape and stores it as a BitmapImage that holds
        /// no reference to the source bitmap. An exact 480x800 window always gets the 480x800 logo.
        /// Otherwise the decision uses the screen settings bounds, not the window size.
        /// </summary>
        private void UpdateBackgroundImage()
        {

            System.Drawing.Bitmap output;

            /* For the CUUH, it can have different dimensions than above so we're going to force the SLS image */
            if (this.Width == 480 && this.Height == 800)
            {
                output = WindowProvider.PRIRORALogo_480x800;
            }
            else
            {
                // Both operands are doubles, so a zero height gives Infinity or NaN instead of
                // throwing. Neither is within the tolerance below, so the SD logo is used.
                double aspectRatio = ((double)m_ScreenSettings.Bounds.Width / (double)m_ScreenSettings.Bounds.Height);
                m_Logger.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"MainWindow: Aspect ratio: {aspectRatio}");

                // The tolerance is 0.1 around 16/9 (about 1.778). 1920x1080 gives 1.778 and the HD
                // logo. 16:10 gives 1.6, which is off by 0.178, and 1280x1024 gives 1.25, so both
                // get the SD logo.
                if ( Math.Abs( aspectRatio - 16.0 / 9.0 ) < 0.1 )
                {
                    output = WindowProvider.PRIRORALogo_HD1;
                }
                else
                {
                    // Hack for DVC SD monitors. They don't support HDCP like the HD ones do, so there can be no HD PRIRORA image
                    output = WindowProvider.PRIRORALogo_SD1;
                }
            }

            using ( MemoryStream memory = new MemoryStream() )
            {
                // Save to a memory stream so it doesn't lock the file - http://stackoverflow.com/questions/5753870/load-bitmapimage-from-a-file-without-locking-the-file
                output.Save(memory, ImageFormat.Bmp);
                // Rewind after Save, otherwise the decoder would start reading at the end of the
                // stream.
                memory.Position = 0;
                var bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad decodes every pixel during EndInit, so the image stays usable after the
                // using block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                BackgroundImage = bitmapimage;
            }
        }

        /// <summary>
        /// Creates and raises the property changed event
        /// </summary>
        /// <param name="name">Name of the property</param>
        protected virtual void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The grid holding the loading bar
        /// </summary>
        public Grid SplashLoadingBar
        {
            get => m_SplashLoadingBar;
            set
            {
                if ( m_SplashLoadingBar == value )
                {
                    return;
                }
                m_SplashLoadingBar = value;
                RaisePropertyChanged("SplashLoadingBar");
            }
        }

        /// <summary>
        /// Sets the progress percentage for the loading bar
        /// </summary>
        /// <param name="percentDone">The percentage to set the loading bar to</param>
        public void ChangeReference(int percentDone)
        {
            const double rectangleWidthToWindowWidthRatio = 14.5;
            // One block per 14.5 DIPs of width, scaled to device pixels. Width 1920 at scale 1
            // gives 132 blocks (132.4 truncated). At scale 1.25 it gives 165.
            var numberOfRectanges = (int)(Width / rectangleWidthToWindowWidthRatio * m_ScreenWidthRatio);

            // The grid is built only on the first call. Later calls only toggle block visibility
            // on the grid that already exists.
            if ( m_SplashLoadingBar == null )
            {
                var createLoadingBarContent = new Grid();

                for ( int i = 0; i < numberOfRectanges; ++i )
                {
                    createLoadingBarContent.ColumnDefinitions.Add( new ColumnDefinition() );
                }

                // Only needs one row, since we're filling it as we fill the bar
                createLoadingBarContent.RowDefinitions.Add( new RowDefinition() );

                // Create a border for the loading bar
                var border = new Border();

                border.BorderThickness = new Thickness( 1 );
                border.BorderBrush     = Brushes.Silver;

                // The border is added before the blocks, so it is drawn underneath them and spans
                // every column of the single row.
                Grid.SetRow( border, 0 );
                Grid.SetColumn( border, 0 );
                Grid.SetColumnSpan( border, numberOfRectanges );

                createLoadingBarContent.Children.Add( border );


                // Create the rectangles which will fill the loading bar
                for ( int k = 0; k < numberOfRectanges; ++k )
                {
                    var loadingBlock = new Rectangle();

                    loadingBlock.Fill = Brushes.Silver;
                    // Visible blocks = floor(percentDone / 100 * count). For 50% of 132, blocks 0
                    // to 65 show. 0 shows none, and anything of 100 or more shows all.
                    loadingBlock.Visibility = k < (int)((percentDone - 0) / (100f - 0) * numberOfRectanges) ? Visibility.Visible : Visibility.Hidden;

                    Grid.SetColumn( loadingBlock, k );
                    Grid.SetRow( loadingBlock, 0 );

                    // Add a spacer around each block
                    if ( k == 0 )
                    {
                        // We're so close to the border that we only need the margin on half the sides it would need elsewhere in the loading bar
                        loadingBlock.Margin = new Thickness( 2, 2, 0 / m_ScreenWidthRatio, 2 );
                    }
// ReSharper disable once RedundantIfElseBlock
                    else if ( k == numberOfRectanges - 1 )
                    {
                        loadingBlock.Margin = new Thickness( 2 / m_ScreenWidthRatio, 2, 2 / m_ScreenWidthRatio, 2 );
                    }
                    else
                    {
                        // 2 / scale DIPs comes out as a 2 device-pixel gap at any DPI. For
                        // example, 2 / 1.5 DIPs times 1.5 equals 2 pixels.
                        loadingBlock.Margin = new Thickness( 2 / m_ScreenWidthRatio, 2, 0, 2 );
                    }

                    createLoadingBarContent.Children.Add( loadingBlock );
                    
                }

                SplashLoadingBar = createLoadingBarContent;
                return;
            }

            var existingLoadingBarContent = m_SplashLoadingBar;
            numberOfRectanges = existingLoadingBarContent.ColumnDefinitions.Count;

            // The search keeps only a Rectangle because the Border also sits in row 0, column 0.
            for ( int i = 0; i < numberOfRectanges; ++i )
            {
                (existingLoadingBarContent.Children.Cast<UIElement>().Where( thisUiElement => Grid.GetRow( thisUiElement ) == 0 && Grid.GetColumn( thisUiElement ) == i && thisUiElement is Rectangle ).First() as Rectangle).Visibility = i < (int)((percentDone - 0) / (100f - 0) * numberOfRectanges) ? Visibility.Visible : Visibility.Hidden;
            }

            // Property change has to exist outside the loops . . . .
            SplashLoadingBar = existingLoadingBarContent;
        }

        /// <summary>
        /// Sets the progress of the loading bar
        /// </summary>
        /// <param name="closeConnectionsStateBarValue">The percentage to set the loading bar to</param>
        public void CopyBitmap( int closeConnectionsStateBarValue )
        {
            ChangeReference(closeConnectionsStateBarValue);
        }

        private void MainWindow_OnSizeChanged( object sender, SizeChangedEventArgs e )
        {
            // Every size change re-picks the logo. This is skipped when there are no screen
            // settings, because the choice reads their bounds.
            if ( m_ScreenSettings != null )
            {
                UpdateBackgroundImage();
            }
        }

        private void MainWindow_OnLoaded( object sender, RoutedEventArgs e )
        {
            // M11 and M22 are device pixels per DIP, for example 1.5 at 144 DPI. They stay 1 if
            // the window has no composition target yet.
            var source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget != null)
            {
                m_ScreenWidthRatio = source.CompositionTarget.TransformToDevice.M11;
                m_ScreenHeightRatio = source.CompositionTarget.TransformToDevice.M22;
            }

            // This should be something we can do in XAML, but we can't, so have to do it here
            // This is good, even without DPI scaling, depending on monitor resolution
            var loadingGrid = (Grid)FindName("LoadingBarContainerGrid");
            if(loadingGrid != null)
            {
                // The XAML row heights are divided by the scale so they cover the same device
                // pixels. At 1.5, 20 becomes 13 and 40 becomes 26, truncated to whole DIPs.
                loadingGrid.RowDefinitions[1].Height = new GridLength((int) (loadingGrid.RowDefinitions[1].Height.Value / m_ScreenHeightRatio) );
                loadingGrid.RowDefinitions[2].Height = new GridLength((int) (loadingGrid.RowDefinitions[2].Height.Value / m_ScreenHeightRatio) );;
            }

        }

        /// <summary>
        ///  Tells the render thread when window position and size has changed
        /// </summary>
        /// <param name="envelopeBounds">Bounds of the current window</param>
        public void SplitDevice( System.Drawing.Rectangle envelopeBounds )
        {
            // Each dimension is assigned only when it differs from the current value truncated to
            // int, so unchanged bounds cause no move or resize.
            if (envelopeBounds.Left != (int)Left)
            {
                Left = envelopeBounds.Left;
            }
            if (envelopeBounds.Top != (int)Top)
            {
                Top = envelopeBounds.Top;
            }
            if (envelopeBounds.Width != (int)Width)
            {
                Width = envelopeBounds.Width;
            }
            if (envelopeBounds.Height != (int)Height)
            {
                Height = envelopeBounds.Height;
            }

            m_Logger.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Updating window position to {Left},{Top}  {Width},{Height}");
        }
    }
}
