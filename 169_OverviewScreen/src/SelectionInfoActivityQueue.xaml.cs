using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using PRIRORA.GUIUtils.Images;

namespace OverviewScreen
{
  public class SelectionInfoActivityQueue : UserControl, IComponentConnector
  {
    private static readonly double s_iconImageHeight = 18.0;
    private static readonly double s_iconImageZoomModeHeight = 35.0;
    private static readonly Thickness s_iconImageMargin = new Thickness(0.0, 10.0, 0.0, 0.0);
    private static readonly Thickness s_iconImageZoomModeMargin = new Thickness(0.0, 20.0, 0.0, 0.0);
    public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof (bool), typeof (SelectionInfoActivityQueue), (new PropertyMetadata((object) false, new PropertyChangedCallback((d, e) => ((SelectionInfoActivityQueue) d).UpdateZoomMode()))));
    private readonly Binding iconBinding;
    private readonly Binding zoomModeIconBinding;
    internal Image iconImage;
    private bool contentLoaded;

    public bool ZoomMode
    {
      get
      {
        return (bool) this.GetValue(SelectionInfoActivityQueue.ZoomModeProperty);
      }
      set
      {
        this.SetValue(SelectionInfoActivityQueue.ZoomModeProperty, (object) value);
      }
    }

    private void UpdateZoomMode()
    {
      this.iconImage.SetBinding(Image.SourceProperty, (BindingBase) (this.ZoomMode ? this.zoomModeIconBinding : this.iconBinding));
      this.iconImage.Margin = this.ZoomMode ? SelectionInfoActivityQueue.s_iconImageZoomModeMargin : SelectionInfoActivityQueue.s_iconImageMargin;
      this.iconImage.Height = this.iconImage.Width = this.ZoomMode ? SelectionInfoActivityQueue.s_iconImageZoomModeHeight : SelectionInfoActivityQueue.s_iconImageHeight;
    }

    public SelectionInfoActivityQueue()
    {
      this.InitializeComponent();
      this.iconImage.VerticalAlignment = VerticalAlignment.Top;
      this.iconImage.HorizontalAlignment = HorizontalAlignment.Center;
      this.iconImage.IsHitTestVisible = false;
      this.iconImage.UseLayoutRounding = true;
      this.iconBinding = new Binding()
      {
        Source = (object) "Interop_MenuBarIcon_Red.png",
        Converter = (IValueConverter) BitmapImageConverter.Instance,
        ConverterParameter = (object) BitmapImageCache.ImageCategory.PriroraIcons
      };
      this.zoomModeIconBinding = new Binding()
      {
        Source = (object) "Interop_MenuBarIcon_Red_2x.png",
        Converter = (IValueConverter) BitmapImageConverter.Instance,
        ConverterParameter = (object) BitmapImageCache.ImageCategory.PriroraIcons
      };
      this.iconImage.SetBinding(Image.SourceProperty, (BindingBase) this.iconBinding);
      this.iconImage.Margin = SelectionInfoActivityQueue.s_iconImageMargin;
      this.iconImage.Height = this.iconImage.Width = SelectionInfoActivityQueue.s_iconImageHeight;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "5.0.13.0")]
    public void InitializeComponent()
    {
      if (this.contentLoaded)
        return;
      this.contentLoaded = true;
      Application.LoadComponent((object) this, new Uri("/OverviewScreen;component/controls/overviewdspdeallocatedbar.xaml", UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "5.0.13.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      if (connectionId == 1)
      {
        this.iconImage = (Image) target;
        return;
      }
      this.contentLoaded = true;
    }
  }
}
