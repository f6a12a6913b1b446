/*
 * Draws a red icon at the top center of an overlay, in a normal or a zoom-mode size. Two image
 * bindings are built once in the constructor, each turning a file name into a bitmap through a
 * shared converter. A zoom change swaps which binding the image uses, along with its margin and
 * size. The constructor applies the normal-mode values because the zoom callback runs only when
 * the value changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIUtils.Images;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewDspDeallocatedBar.xaml
    /// </summary>
    public partial class ReferenceTypeDriveConverter : UserControl
    {
        private readonly System.Windows.Data.Binding _iconImageOnNormalMode;
        private readonly System.Windows.Data.Binding _iconImageOnZoomMode;

        private static readonly double s_iconImageHeight = 18;
        private static readonly double s_iconImageZoomModeHeight = 35;

        private static readonly Thickness s_iconImageMargin = new Thickness(0, 10, 0, 0);
        private static readonly Thickness s_iconImageZoomModeMargin = new Thickness(0, 20, 0, 0);


        public static readonly DependencyProperty ZoomModeProperty =
           DependencyProperty.Register("ZoomMode", typeof(bool), typeof(ReferenceTypeDriveConverter), new PropertyMetadata(false,
               delegate (DependencyObject d, DependencyPropertyChangedEventArgs e) {
                   ((ReferenceTypeDriveConverter)d).OnZoomModeChanged();
               }));

        public bool ZoomMode
        {
            get { return (bool)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        public ReferenceTypeDriveConverter()
        {
            InitializeComponent();
            _iconImage.VerticalAlignment = VerticalAlignment.Top;
            _iconImage.HorizontalAlignment = HorizontalAlignment.Center;
            // The icon itself takes no mouse or touch hits.
            _iconImage.IsHitTestVisible = false;
            _iconImage.UseLayoutRounding = true;

            // The binding source is the file name string; the converter and its Interop category
            // turn it into the bitmap.
            _iconImageOnNormalMode = new System.Windows.Data.Binding
            {
                Source = "Interop_MenuBarIcon_Red.png",
                Converter = BitmapImageConverter.Instance,
                ConverterParameter = BitmapImageCache.ImageCategory.Interop

            };

            _iconImageOnZoomMode = new System.Windows.Data.Binding
            {
                Source = "Interop_MenuBarIcon_Red_2x.png",
                Converter = BitmapImageConverter.Instance,
                ConverterParameter = BitmapImageCache.ImageCategory.Interop

            };

            _iconImage.SetBinding(Image.SourceProperty, _iconImageOnNormalMode);

            _iconImage.Margin = s_iconImageMargin;
            // Height and width get the same value, so the icon stays square: 18 by 18 with a 10
            // pixel top margin, or 35 by 35 with 20 when zoomed.
            _iconImage.Height= _iconImage.Width= s_iconImageHeight;
        }

        private void OnZoomModeChanged()
        {
            // Setting a binding replaces the one already on the image source, so only one of the
            // two bindings is active at a time.
            _iconImage.SetBinding(Image.SourceProperty, ZoomMode ? _iconImageOnZoomMode : _iconImageOnNormalMode);

            _iconImage.Margin = ZoomMode ? s_iconImageZoomModeMargin : s_iconImageMargin;
            _iconImage.Height = _iconImage.Width = ZoomMode ? s_iconImageZoomModeHeight : s_iconImageHeight;
        }
    }
}
