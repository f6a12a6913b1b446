/*
 * A WPF window that shows a background logo and a segmented progress bar, exposing both through
 * change-notifying properties for binding. On load it reads the device DPI scale and shrinks two
 * row heights of the loading-bar grid by it. Size changes reload the logo, chosen by the exact
 * window size or by the screen's aspect ratio. HideRegistry builds the bar grid on its first call
 * and afterwards only toggles cell visibility; ResolvePackage simply forwards to it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.ScreenConfigurationLib;

namespace SystemStartSequencer
{
	public partial class NodeHelper : Window, INotifyPropertyChanged
	{
		#region Fields
			private BitmapImage m_BackgroundImage;
			private Grid m_SplashLoadingBar;
			private ScreenSettings m_ScreenSettings;
			private readonly SeverityTraceSource m_AppTraceSource;

			/// <summary>
			/// Both scales stay 1 until MainWindow_OnLoaded reads the real device transform, so a
			/// bar built before loading uses unscaled widths.
			/// </summary>
			private double m_DpiScaleX = 1;
			private double m_DpiScaleY = 1;
		#endregion

		public NodeHelper(
			SeverityTraceSource appTraceSource,
			ScreenSettings screenSettings,
			double wide,
			double high)
		{
			m_AppTraceSource = appTraceSource;
			m_ScreenSettings = screenSettings;

			InitializeComponent();
			Width = wide;
			Height = high;

			if (ProcessUtil.SaveIcon == true)
			{
				Topmost = true; // necessary for splash screen
			}
		}

		#region Public Properties

			public event PropertyChangedEventHandler PropertyChanged;
			public BitmapImage BackgroundImage
			{
				get { return m_BackgroundImage; }
				set
				{
					if (m_BackgroundImage == value)
					{
						return;
					}
					m_BackgroundImage = value;
					OnPropertyChanged(); // similar to OnPropertyChanged("BackgroundImage");
				}
			}
			public Grid SplashLoadingBar
			{
				get
				{
					return m_SplashLoadingBar;
				}
				set
				{
					if (m_SplashLoadingBar == value)
					{
						return;
					}
					m_SplashLoadingBar = value;
					OnPropertyChanged();
				}
			}

		#endregion

		public void HideRegistry(int percentage)
		{
			// Cell count from width and DPI, truncated: a width of 480 at scale 1 gives 480/14.5 =
			// 33.1, so 33 columns; at scale 1.5 it gives 49.6, so 49.
			int columns = (int)(this.Width / 14.5 * m_DpiScaleX);

			if (m_SplashLoadingBar == null)
			{
				var grid = new Grid();

				for (int i = 0; i < columns; i++)
				{
					grid.ColumnDefinitions.Add(new ColumnDefinition());
				}

				grid.RowDefinitions.Add(new RowDefinition());

				// The border spans every column and is added before the cells, so the rectangles
				// draw over it.
				var border = new Border();
				border.BorderThickness = new Thickness(1);
				border.BorderBrush = Brushes.Silver;
				Grid.SetRow(border, 0);
				Grid.SetColumn(border, 0);
				Grid.SetColumnSpan(border, columns);
				grid.Children.Add(border);

				for (int i = 0; i < columns; i++)
				{
					var progressCell = new System.Windows.Shapes.Rectangle();
					progressCell.Fill = Brushes.Silver;
					// Visible cells are floor(percentage/100*columns): 50% of 33 columns gives
					// 16.5, so cells 0 to 15 show. Values of 100 or more show every cell, and zero
					// or less show none.
					progressCell.Visibility = i < (int) ((percentage - 0f) / 100f * columns) 
						? Visibility.Visible : Visibility.Hidden;
					Grid.SetColumn(progressCell, i);
					Grid.SetRow(progressCell, 0);

					// Interior cells have only a left margin, which forms the gap between cells.
					// The last cell also gets a right margin so it stays clear of the border.
					if (i == 0)
					{
						progressCell.Margin = new Thickness(2, 2, 0 / m_DpiScaleX, 2);
					}
					else if (i == columns - 1)
					{
						progressCell.Margin = new Thickness(2 / m_DpiScaleX, 2, 2 / m_DpiScaleX, 2);
					}
					else
					{
						progressCell.Margin = new Thickness(2 / m_DpiScaleX, 2, 0, 2);
					}

					grid.Children.Add(progressCell);
				}

				// Assigning through the property raises PropertyChanged so the bound view picks up
				// the new grid.
				SplashLoadingBar = grid;
				return;
			}

			// Later calls only toggle visibility on the existing cells, so the column count is
			// taken from the grid built on the first call, whatever the width is now.
			var existing = m_SplashLoadingBar;
			columns = existing.ColumnDefinitions.Count;

			// Column 0 row 0 holds both the border and the first rectangle, so the type filter on
			// First picks the rectangle.
			for (int i = 0; i < columns; i++)
			{
				(
					from UIElement value in existing.Children.Cast<UIElement>()
					where Grid.GetRow(value) == 0 && Grid.GetColumn(value) == i
					select value
				).First(x => x is System.Windows.Shapes.Rectangle)
				.Visibility = i < (int)((percentage - 0f) / 100f * columns)
					? Visibility.Visible : Visibility.Hidden;
			}

			// This assigns the same instance, so the setter's equality check returns early and no
			// change notification is raised.
			SplashLoadingBar = existing;
		}
		public void ResolvePackage(int percentage)
		{
			HideRegistry(percentage);
		}

		private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// UpdateBackgroundImage reads the screen bounds, so it runs only when screen settings
			// were supplied.
			if (m_ScreenSettings != null)
			{
				UpdateBackgroundImage();
			}
		}
		private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			PresentationSource source = PresentationSource.FromVisual(this);
			// Without a presentation source or composition target, the scales keep their defaults
			// of 1.
			if (source != null && source.CompositionTarget != null)
			{
				m_DpiScaleX = source.CompositionTarget.TransformToDevice.M11;
				m_DpiScaleY = source.CompositionTarget.TransformToDevice.M22;
			}

			Grid loadingBarGrid = (Grid)FindName("LoadingBarContainerGrid");
			if (loadingBarGrid != null)
			{
				// Row heights are divided by the vertical DPI scale and truncated, e.g. 30 at
				// scale 1.5 becomes 20. This needs at least three row definitions.
				loadingBarGrid.RowDefinitions[1].Height = new GridLength((int)(loadingBarGrid.RowDefinitions[1].Height.Value / m_DpiScaleY));
				loadingBarGrid.RowDefinitions[2].Height = new GridLength((int)(loadingBarGrid.RowDefinitions[2].Height.Value / m_DpiScaleY));
			}
		}
		private void UpdateBackgroundImage()
		{
			// generate logo - select bitmap
			System.Drawing.Bitmap logo;
			// An exact 480x800 window gets its own logo; any other size picks a logo by aspect
			// ratio.
			if (Width == 480 && Height == 800)
			{
				logo = AssemblyStack.PRIRORALogo_480x800;
			}
			else
			{
				double aspectRatio = (double)m_ScreenSettings.Bounds.Width / m_ScreenSettings.Bounds.Height;
					m_AppTraceSource.TraceEvent(TraceEventType.Information, 0, $"MainWindow: Aspect ratio: {aspectRatio}");

				// Anything within 0.1 of 16:9 (about 1.778) counts as HD. 1920x1080 gives 1.778
				// and is HD, 16:10 gives 1.6 and is SD, and 1280x1024 gives 1.25 and is SD.
				if (Math.Abs(aspectRatio - 16.0 / 9.0) < 0.1)
				{
					logo = AssemblyStack.PRIRORALogo_HD1;
				}
				else
				{
					logo = AssemblyStack.PRIRORALogo_SD1;
				}
			}

			// generate logo - create image
			using (var memoryStream = new MemoryStream())
			{
				logo.Save(memoryStream, ImageFormat.Bmp);
				// Rewinding is needed because Save leaves the stream positioned at its end.
				memoryStream.Position = 0;

				var customSplashLogo = new BitmapImage();
				customSplashLogo.BeginInit();
				customSplashLogo.StreamSource = memoryStream;
				// OnLoad decodes the whole image at EndInit, so the stream can be disposed when
				// the using block closes.
				customSplashLogo.CacheOption = BitmapCacheOption.OnLoad;
				customSplashLogo.EndInit();

				BackgroundImage = customSplashLogo;
			}
		}
		/// <summary>
		/// CallerMemberName fills in the calling property's name when no name is passed.
		/// </summary>
		protected virtual void OnPropertyChanged([CallerMemberName] string aName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(aName));
		}
	}
}
