/*
 * WPF window placed over one screen's bounds that shows a splash background and a segmented
 * loading bar, both published through properties that raise PropertyChanged for binding. On Loaded
 * it records the DPI scale, which later sets the bar's segment count and margins, and it shrinks
 * two rows of LoadingBarContainerGrid. Size changes reselect the background. ChangeContext, or
 * CopyEmulator forwarding to it, builds the bar once and afterwards only toggles its segments.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using Image = System.Drawing.Image;
using Point = System.Windows.Point;

namespace SystemStartSequencer
{
	/// <summary>
	///     Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class ConfigQueue : INotifyPropertyChanged
	{
		private readonly PRIRORA.Severity.SeverityTraceSource  ssts;
		private readonly PRIRORA.ScreenConfigurationLib.ScreenSettings         m_ss;

		private BitmapImage prirora_BackgroundImage;

		private Grid prirora_nextLoadingBarGrid;

		public ConfigQueue( PRIRORA.Severity.SeverityTraceSource sseq, PRIRORA.ScreenConfigurationLib.ScreenSettings sclss, System.Drawing.Rectangle screenBounds )
		{
			this.ssts = sseq;
			this.m_ss = sclss;

			this.InitializeComponent();

			this.Left = (Double)screenBounds.Left;
			this.Top  = (Double)screenBounds.Top;
			this.Width  = (Double)screenBounds.Width;
			this.Height = (Double)screenBounds.Height;

			if( PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole )
				this.Topmost = true;
		}

		public string ScreenDeviceId
		{
			get { return this.m_ss.DeviceId; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public BitmapImage BackgroundImage
		{
			get { return this.prirora_BackgroundImage; }
			set
			{
				// Reassigning the same image raises no notification.
				if( this.prirora_BackgroundImage == value )
					return;
				this.prirora_BackgroundImage = value;
				this.OnPropertyChanged( "BackgroundImage" );
			}
		}

		private void BatchBuildDisk()
		{
			Image splashbg;
			// An exact 480x800 window has its own logo. Other sizes go by the aspect ratio of the
			// settings' Bounds, not of the window: 1920x1080 gives 1.78, within 0.1 of 16:9, so
			// HD1 is used, while 1280x800 gives 1.6, so SD1 is used.
			if( this.Width == 480 && this.Height == 800 )
			{
				splashbg = EmulatorSerializer.PRIRORALogo_480x800;
			}
			else
			{
				double aspectRatio = ( (Double)this.m_ss.Bounds.Width / (Double)this.m_ss.Bounds.Height );
				this.ssts.TraceEvent( TraceEventType.Information, 0, "MainWindow: Aspect ratio: {0}", aspectRatio );

				splashbg = Math.Abs( aspectRatio - (16d/9d) ) < 0.1
					? EmulatorSerializer.PRIRORALogo_HD1
					: EmulatorSerializer.PRIRORALogo_SD1;
			}
			//
			// Load the splash screen image bits into our BitmapImage
			//
			using( var m = new MemoryStream() )
			{
				splashbg.Save( m, System.Drawing.Imaging.ImageFormat.Bmp );
				// Rewinding lets BitmapImage read from the start, and OnLoad reads everything
				// during EndInit, so the stream can be disposed when the using block ends.
				m.Position = 0;
				var bmi = new BitmapImage();
				bmi.BeginInit();
				bmi.StreamSource = m;
				bmi.CacheOption = BitmapCacheOption.OnLoad;
				bmi.EndInit();

				this.BackgroundImage = bmi;
			}
		}
		protected virtual void OnPropertyChanged( string propertyName )
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public Grid SplashLoadingBar
		{
			get { return this.prirora_nextLoadingBarGrid; }
			set
			{
				if( this.prirora_nextLoadingBarGrid == value )
					return;
				this.prirora_nextLoadingBarGrid = value;
				this.OnPropertyChanged( "SplashLoadingBar" );
			}
		}

		public void ChangeContext( int visiblePercentage )
		{
			// The count is the width over 14.5, times the X DPI factor, truncated: 1920 wide at
			// scale 1 gives 132 segments. The factor is 1 until MainWindow_OnLoaded sets it.
			int howMany = (Int32)( this.Width / 14.5f * prirora_previousDpiDivisorX );

			Grid loadingBarGrid = this.prirora_nextLoadingBarGrid;
			if( loadingBarGrid == null )
			{
				//
				// Create a new Grid
				//
				loadingBarGrid = new Grid();
				//
				// Create [howMany] grid columns
				//
				for( int index = 0; index < howMany; index++ )
					loadingBarGrid.ColumnDefinitions.Add( new ColumnDefinition() );
				//
				// And single grid row
				//
				loadingBarGrid.RowDefinitions.Add( new RowDefinition() );

				var border = new Border();
				border.BorderThickness = new Thickness( 1 );
				border.BorderBrush = Brushes.Silver;

				Grid.SetRow( border, 0 );
				Grid.SetColumn( border, 0 );
				Grid.SetColumnSpan( border, howMany );
				loadingBarGrid.Children.Add( border );
				//
				// Create [howMany] loading bar segments
				//
				for( int index = 0; index < howMany; index++ )
				{
					var rect = new Rectangle();
					rect.Fill = Brushes.Silver;
					// Visible segments are the indices below the truncated share: 50 percent of
					// 132 shows indices 0 to 65. Values over 100 show all segments, and zero or
					// less shows none.
					rect.Visibility = index < (Int32)( ( visiblePercentage - 0f ) / 100f * howMany )
						? Visibility.Visible
						: Visibility.Hidden;
					Grid.SetColumn( rect, index );
					Grid.SetRow( rect, 0 );
					// Gaps come from left margins divided by the DPI factor. The first segment
					// keeps an unscaled left margin of 2, and the last adds a right margin to
					// clear the border.
					if( index == 0 )
					{
						rect.Margin = new Thickness( 2, 2, 0 / prirora_previousDpiDivisorX, 2 );
					}
					else if( index == howMany - 1 )
					{
						rect.Margin = new Thickness( 2 / prirora_previousDpiDivisorX, 2, 2 / prirora_previousDpiDivisorX, 2 );
					}
					else
					{
						rect.Margin = new Thickness( 2 / prirora_previousDpiDivisorX, 2, 0, 2 );
					}

					loadingBarGrid.Children.Add( rect );
				}

				this.SplashLoadingBar = loadingBarGrid;
			}
			else
			{
				//
				// Modify existing Grid
				//
				howMany = loadingBarGrid.ColumnDefinitions.Count;
				for( int index = 0; index < howMany; index++ )
					( loadingBarGrid.Children.Cast<UIElement>().Where( x => Grid.GetRow( x ) == 0 && Grid.GetColumn( x ) == index ).First( x => x is Rectangle ) as Rectangle ).Visibility = index < (Int32)( ( visiblePercentage - 0f ) / 100f * howMany )
						? Visibility.Visible
						: Visibility.Hidden;

				this.SplashLoadingBar = loadingBarGrid;
			}
		}

		public void CopyEmulator( int visiblePercentage )
		{
			this.ChangeContext( visiblePercentage );
		}

		private void MainWindow_OnSizeChanged( object sender, SizeChangedEventArgs e )
		{
			// Without settings, BatchBuildDisk would read Bounds of null.
			if( this.m_ss == null )
				return;

			this.BatchBuildDisk();
		}

		private Double prirora_previousDpiDivisorX = 1;
		private Double prirora_previousDpiDivisorY = 1;

		private void MainWindow_OnLoaded( object sender, RoutedEventArgs e )
		{
			PresentationSource source = PresentationSource.FromVisual( this );
			if( source != null && source.CompositionTarget != null )
			{
				// These are device pixels per device-independent unit, such as 1.5 at 144 DPI;
				// without a composition target both stay 1.
				this.prirora_previousDpiDivisorX = source.CompositionTarget.TransformToDevice.M11;
				this.prirora_previousDpiDivisorY = source.CompositionTarget.TransformToDevice.M22;
			}

			//
			// Fix LoadingBarGrid rows 1 and 2 Height values
			//
			Grid loadingBarGrid = (Grid)this.FindName( "LoadingBarContainerGrid" );
			if( loadingBarGrid != null )
			{
				// Design heights are divided by the Y factor and truncated, so 30 at scale 1.25
				// becomes 24. Rows 1 and 2 must exist.
				loadingBarGrid.RowDefinitions[1].Height = new GridLength( (Int32)( loadingBarGrid.RowDefinitions[1].Height.Value / this.prirora_previousDpiDivisorY ) );
				loadingBarGrid.RowDefinitions[2].Height = new GridLength( (Int32)( loadingBarGrid.RowDefinitions[2].Height.Value / this.prirora_previousDpiDivisorY ) );
			}
		}

		public void BuildTextFile( System.Drawing.Rectangle screenBounds )
		{
			// Each edge is assigned only when it differs from the truncated current value, so
			// unchanged edges trigger no property update.
			if( screenBounds.Left != (Int32)this.Left )
				this.Left = (Double)screenBounds.Left;
			if( screenBounds.Top != (Int32)this.Top )
				this.Top = (Double)screenBounds.Top;
			if( screenBounds.Width != (Int32)this.Width )
				this.Width = (Double)screenBounds.Width;
			if( screenBounds.Height != (Int32)this.Height )
				this.Height = (Double)screenBounds.Height;

			this.ssts.TraceEvent( TraceEventType.Information, 0, string.Format( "Updating window position to {0},{1}  {2},{3}", this.Left, this.Top, this.Width, this.Height ) );
		}
	}
}
