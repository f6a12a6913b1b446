/*
 * Shows one image whose binding, margin and square size follow ZoomMode: two bindings from a fixed
 * file name through a converter are built once in the constructor, and the ZoomMode callback swaps
 * which one the image uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.GUIUtils.Images;

namespace OverviewScreen
{
    public partial class TreeNodeEventArgsOutlineAttribute : UserControl
    {
        static readonly double s_iconImageHeight = 18;
        static readonly double s_iconImageZoomModeHeight = 35;
        static readonly Thickness s_iconImageMargin = new Thickness(0, 10, 0, 0);
        static readonly Thickness s_iconImageZoomModeMargin = new Thickness(0, 20, 0, 0);

        /// <summary>
        /// Runs only on a change, so the constructor itself applies the standard binding and sizes
        /// for the default false.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof(bool), typeof(TreeNodeEventArgsOutlineAttribute), new PropertyMetadata(false, (o, e) => ((TreeNodeEventArgsOutlineAttribute) o).UpdateIconImage()));

        /// <summary>
        /// Kept so each ZoomMode change reapplies an existing binding instead of building a new
        /// one.
        /// </summary>
        readonly Binding _redIconImageBinding;
        readonly Binding _redIconImageZoomModeBinding;

        public bool ZoomMode
        {
            get { return (bool) GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value);  }
        }
        
        #region Constructor

        public TreeNodeEventArgsOutlineAttribute()
        {
            InitializeComponent();

            userDataMap.VerticalAlignment = VerticalAlignment.Top;
            userDataMap.HorizontalAlignment = HorizontalAlignment.Center;
            // With hit testing off, pointer input passes through the image to whatever lies
            // beneath it.
            userDataMap.IsHitTestVisible = false;
            userDataMap.UseLayoutRounding = true;

            _redIconImageBinding = new Binding {Source = "Interop_MenuBarIcon_Red.png", Converter = BitmapImageConverter.Instance, ConverterParameter = BitmapImageCache.ImageCategory.DewarAlarm};
            _redIconImageZoomModeBinding = new Binding { Source = "Interop_MenuBarIcon_Red_2x.png", Converter = BitmapImageConverter.Instance, ConverterParameter = BitmapImageCache.ImageCategory.DewarAlarm };

            userDataMap.SetBinding(Image.SourceProperty, _redIconImageBinding);
            userDataMap.Margin = s_iconImageMargin;
            userDataMap.Height = userDataMap.Width = s_iconImageHeight;
        }

        #endregion Constructor
        
        void UpdateIconImage()
        {
            userDataMap.SetBinding(Image.SourceProperty, ZoomMode ? _redIconImageZoomModeBinding : _redIconImageBinding);
            userDataMap.Margin = ZoomMode ? s_iconImageZoomModeMargin : s_iconImageMargin;
            // Width is set equal to height: 35 with a top margin of 20 when zoomed, 18 with a top
            // margin of 10 otherwise.
            userDataMap.Height = userDataMap.Width = ZoomMode ? s_iconImageZoomModeHeight : s_iconImageHeight;
        }
    }
}
