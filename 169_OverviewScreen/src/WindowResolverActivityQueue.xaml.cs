using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
  public class WindowResolverActivityQueue : UserControl, ISelectionBank, IComponentConnector
  {
    private static readonly Thickness s_stdMargin = new Thickness(0.1);
    private static readonly Thickness s_zoomMargin = new Thickness(0.2);
    private static readonly double s_overviewChannelGroupHeight = 196.0;
    private static readonly double s_overviewChannelGroupZoomModeHeight = 392.0;
    private static readonly double s_overviewChannelGroupWidth = 290.0;
    private static readonly double s_overviewChannelGroupZoomModeWidth = 580.0;
    private static readonly GridLength s_overviewChannelBarsWrapPanelRowGridLength = new GridLength(180.0, GridUnitType.Pixel);
    private static readonly GridLength s_overviewChannelBarsWrapPanelRowZoomModeGridLength = new GridLength(360.0, GridUnitType.Pixel);
    public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof (bool), typeof (WindowResolverActivityQueue), new PropertyMetadata((object) false, new PropertyChangedCallback((d, e) => ((WindowResolverActivityQueue) d).UpdateZoomMode())));
    private bool contentLoaded;
    internal WindowResolverActivityQueue overviewChannelGroup;
    internal RowDefinition channelBarsRow;
    internal WrapPanel channelBarsWrapPanel;

    IEnumerable<ISelectionStrip> ISelectionBank.Strips
    {
      get
      {
        return this.channelBarsWrapPanel.Children.OfType<ISelectionStrip>();
      }
    }

    public bool ZoomMode
    {
      get
      {
        return (bool) this.GetValue(WindowResolverActivityQueue.ZoomModeProperty);
      }
      set
      {
        this.SetValue(WindowResolverActivityQueue.ZoomModeProperty, (object) value);
      }
    }

    private void UpdateZoomMode()
    {
      this.Height = this.ZoomMode ? WindowResolverActivityQueue.s_overviewChannelGroupZoomModeHeight : WindowResolverActivityQueue.s_overviewChannelGroupHeight;
      this.Width = this.ZoomMode ? WindowResolverActivityQueue.s_overviewChannelGroupZoomModeWidth : WindowResolverActivityQueue.s_overviewChannelGroupWidth;
      this.Margin = this.ZoomMode ? WindowResolverActivityQueue.s_zoomMargin : WindowResolverActivityQueue.s_stdMargin;
      this.channelBarsRow.Height = this.ZoomMode ? WindowResolverActivityQueue.s_overviewChannelBarsWrapPanelRowZoomModeGridLength : WindowResolverActivityQueue.s_overviewChannelBarsWrapPanelRowGridLength;
    }

    public WindowResolverActivityQueue()
    {
      this.InitializeComponent();
      this.Height = WindowResolverActivityQueue.s_overviewChannelGroupHeight;
      this.Width = WindowResolverActivityQueue.s_overviewChannelGroupWidth;
      this.Margin = WindowResolverActivityQueue.s_stdMargin;
      this.channelBarsRow.Height = WindowResolverActivityQueue.s_overviewChannelBarsWrapPanelRowGridLength;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "5.0.13.0")]
    public void InitializeComponent()
    {
      if (this.contentLoaded)
        return;
      this.contentLoaded = true;
      Application.LoadComponent((object) this, new Uri("/OverviewScreen;component/controls/overviewchannelgroup.xaml", UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "5.0.13.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          this.overviewChannelGroup = (WindowResolverActivityQueue) target;
          break;
        case 2:
          this.channelBarsRow = (RowDefinition) target;
          break;
        case 3:
          this.channelBarsWrapPanel = (WrapPanel) target;
          break;
        default:
          this.contentLoaded = true;
          break;
      }
    }
  }
}
