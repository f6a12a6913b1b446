using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.BrariTor.Views;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
  public class ActionStackActivityQueue : UserControl, ISelectionStrip, IComponentConnector
  {
    private static readonly double s_dspDeallocatedControlStdWidth = 24.0;
    private static readonly double s_dspDeallocatedControlZoomModeWidth = 46.0;
    private static readonly double s_dspDeallocatedControlStdHeight = 182.0;
    private static readonly double s_dspDeallocatedControlZoomModeHeight = 358.0;
    public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof (bool), typeof (ActionStackActivityQueue), (new PropertyMetadata((object) false, new PropertyChangedCallback((d, e) => ((ActionStackActivityQueue) d).UpdateZoomMode()))));
    private static readonly double s_signalMeterHeight = 46.0;
    private static readonly double s_signalMeterZoomModeHeight = 90.0;
    private static readonly double s_signalMeterExpandedHeight = 120.0;
    private static readonly double s_signalMeterZoomModeExpandedHeight = 241.0;
    private static readonly GridLength s_grindLength0Pt = new GridLength(0.0);
    private static readonly GridLength s_grindLength4Pt = new GridLength(4.0);
    private static readonly GridLength s_grindLength8Pt = new GridLength(8.0);
    private static readonly GridLength s_grindLength11Pt = new GridLength(11.0);
    private static readonly GridLength s_grindLength12Pt = new GridLength(12.0);
    private static readonly GridLength s_grindLength16Pt = new GridLength(16.0);
    private static readonly GridLength s_grindLength22Pt = new GridLength(22.0);
    private static readonly GridLength s_grindLength26Pt = new GridLength(26.0);
    private static readonly GridLength s_grindLength92Pt = new GridLength(92.0);
    private static readonly GridLength s_grindLength47Pt = new GridLength(47.0);
    private static readonly GridLength s_grindLength28Pt = new GridLength(28.0);
    private static readonly GridLength s_grindLength14Pt = new GridLength(14.0);
    private static readonly GridLength s_grindLength86Pt = new GridLength(86.0);
    private static readonly GridLength s_grindLength43Pt = new GridLength(43.0);
    private static readonly GridLength s_overviewChannelBarExpandedMetersRowHeight = new GridLength(121.0);
    private static readonly GridLength s_overviewChannelBarExpandedMetersRowZoomModeHeight = new GridLength(240.0);
    public static readonly DependencyProperty OverviewMeterIsExpandedProperty = DependencyProperty.Register("OverviewMeterIsExpanded", typeof (bool), typeof (ActionStackActivityQueue), (new PropertyMetadata((object) false, new PropertyChangedCallback((d, e) => ((ActionStackActivityQueue) d).UpdateRowHeights()))));
    private ISelectionManager selectionManager;
    private XmlFileSiteActivityQueue channelBarViewModel;
    private OverviewDspDeallocatedBarHolder dspDeallocatedBarHolder;
    private bool contentLoaded;
    internal ActionStackActivityQueue overviewChannelBar;
    internal Canvas dspDeallocatedCanvas;
    internal RowDefinition metersRow;
    internal RowDefinition collapsibleRow1;
    internal RowDefinition collapsibleRow2;
    internal RowDefinition collapsibleRow3;
    internal RowDefinition collapsibleRow4;
    internal RowDefinition fixedRow1;
    internal RowDefinition fixedRow2;
    internal RowDefinition fixedRow3;
    internal RowDefinition collapsibleRow5;
    internal RowDefinition fixedRow4;
    internal DirectorySettingsActivityQueue signalMeter;
    internal OverviewButton overviewButton1;
    internal OverviewButton overviewButton2;
    internal Border border1;
    internal OverviewButton overviewButton3;
    internal OverviewButton overviewButton4;
    internal Border border2;

    private sealed class OverviewDspDeallocatedBarHolder
    {
      public SelectionInfoActivityQueue Bar;
      public bool IsShown;
    }

    ISelectionManager ISelectionStrip.SelectionManager
    {
      get
      {
        return this.selectionManager;
      }
      set
      {
        this.selectionManager = value;
      }
    }

    LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch
    {
      get
      {
        return (this.DataContext as XmlFileSiteActivityQueue)?.GlobalStripControlsSelectSwitch;
      }
    }

    bool ISelectionStrip.HasTouches
    {
      get
      {
        return this.AreAnyTouchesOver;
      }
    }

    private XmlFileSiteActivityQueue ChannelBarViewModel
    {
      get
      {
        return this.channelBarViewModel;
      }
      set
      {
        this.channelBarViewModel = value;
      }
    }

    public bool ZoomMode
    {
      get
      {
        return (bool) this.GetValue(ActionStackActivityQueue.ZoomModeProperty);
      }
      set
      {
        this.SetValue(ActionStackActivityQueue.ZoomModeProperty, (object) value);
      }
    }

    private void UpdateZoomMode()
    {
      this.fixedRow1.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength28Pt : ActionStackActivityQueue.s_grindLength14Pt;
      this.fixedRow2.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength28Pt : ActionStackActivityQueue.s_grindLength14Pt;
      this.fixedRow3.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength28Pt : ActionStackActivityQueue.s_grindLength14Pt;
      this.fixedRow4.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength26Pt : ActionStackActivityQueue.s_grindLength12Pt;
      this.UpdateRowHeights();
      this.UpdateDspDeallocatedBarSize();
    }

    public bool OverviewMeterIsExpanded
    {
      get
      {
        return (bool) this.GetValue(ActionStackActivityQueue.OverviewMeterIsExpandedProperty);
      }
      set
      {
        this.SetValue(ActionStackActivityQueue.OverviewMeterIsExpandedProperty, (object) value);
      }
    }

    private void UpdateRowHeights()
    {
      this.signalMeter.Margin = this.ZoomMode ? new Thickness(3.0, 2.0, 3.0, 0.0) : new Thickness(2.0, 1.0, 2.0, 0.0);
      if (this.OverviewMeterIsExpanded)
      {
        this.metersRow.Height = this.ZoomMode ? ActionStackActivityQueue.s_overviewChannelBarExpandedMetersRowZoomModeHeight : ActionStackActivityQueue.s_overviewChannelBarExpandedMetersRowHeight;
        this.signalMeter.Height = this.ZoomMode ? ActionStackActivityQueue.s_signalMeterZoomModeExpandedHeight : ActionStackActivityQueue.s_signalMeterExpandedHeight;
        this.collapsibleRow5.Height = this.collapsibleRow4.Height = this.collapsibleRow3.Height = this.collapsibleRow1.Height = this.collapsibleRow2.Height = ActionStackActivityQueue.s_grindLength0Pt;
      }
      else
      {
        this.metersRow.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength92Pt : ActionStackActivityQueue.s_grindLength47Pt;
        this.signalMeter.Height = this.ZoomMode ? ActionStackActivityQueue.s_signalMeterZoomModeHeight : ActionStackActivityQueue.s_signalMeterHeight;
        this.collapsibleRow1.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength16Pt : ActionStackActivityQueue.s_grindLength8Pt;
        this.collapsibleRow2.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength16Pt : ActionStackActivityQueue.s_grindLength8Pt;
        this.collapsibleRow3.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength8Pt : ActionStackActivityQueue.s_grindLength4Pt;
        this.collapsibleRow4.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength22Pt : ActionStackActivityQueue.s_grindLength11Pt;
        this.collapsibleRow5.Height = this.ZoomMode ? ActionStackActivityQueue.s_grindLength86Pt : ActionStackActivityQueue.s_grindLength43Pt;
      }
    }

    public ActionStackActivityQueue()
    {
      this.InitializeComponent();
      this.collapsibleRow1.Height = ActionStackActivityQueue.s_grindLength8Pt;
      this.collapsibleRow2.Height = ActionStackActivityQueue.s_grindLength8Pt;
      this.collapsibleRow3.Height = ActionStackActivityQueue.s_grindLength4Pt;
      this.collapsibleRow4.Height = ActionStackActivityQueue.s_grindLength11Pt;
      this.metersRow.Height = ActionStackActivityQueue.s_grindLength47Pt;
      this.signalMeter.Height = ActionStackActivityQueue.s_signalMeterHeight;
      this.fixedRow1.Height = ActionStackActivityQueue.s_grindLength14Pt;
      this.fixedRow2.Height = ActionStackActivityQueue.s_grindLength14Pt;
      this.fixedRow3.Height = ActionStackActivityQueue.s_grindLength14Pt;
      this.collapsibleRow5.Height = ActionStackActivityQueue.s_grindLength43Pt;
      this.fixedRow4.Height = ActionStackActivityQueue.s_grindLength12Pt;
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.OverviewChannelBar_DataContextChanged);
    }

    private void OverviewChannelBar_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      XmlFileSiteActivityQueue channelBarViewModel = this.DataContext as XmlFileSiteActivityQueue;
      if (channelBarViewModel == null)
        return;
      if (this.ChannelBarViewModel != null)
        this.ChannelBarViewModel.DSPDeallocated.BoolStateChanged -= new EventHandler(this.OnDspDeallocatedStateChanged);
      this.ChannelBarViewModel = channelBarViewModel;
      this.ChannelBarViewModel.DSPDeallocated.BoolStateChanged += new EventHandler(this.OnDspDeallocatedStateChanged);
      this.UpdateDspDeallocatedBar();
    }

    private void OnDspDeallocatedStateChanged(object sender, EventArgs e)
    {
      this.UpdateDspDeallocatedBar();
    }

    private void UpdateDspDeallocatedBar()
    {
      if (this.ChannelBarViewModel == null)
        return;
      if (this.dspDeallocatedBarHolder == null)
      {
        SelectionInfoActivityQueue infoActivityQueue = new SelectionInfoActivityQueue();
        infoActivityQueue.Width = this.dspDeallocatedCanvas.Width;
        infoActivityQueue.Height = this.dspDeallocatedCanvas.Height;
        SelectionInfoActivityQueue activityQueue = infoActivityQueue;
        activityQueue.ZoomMode = this.ZoomMode;
        this.dspDeallocatedBarHolder = new OverviewDspDeallocatedBarHolder() { Bar = activityQueue };
      }
      if (this.ChannelBarViewModel.DSPDeallocated.BoolLedState)
      {
        if (this.dspDeallocatedBarHolder.IsShown)
          return;
        this.UpdateDspDeallocatedBarSize();
        this.dspDeallocatedCanvas.Children.Insert(0, (UIElement) this.dspDeallocatedBarHolder.Bar);
        this.dspDeallocatedBarHolder.IsShown = true;
      }
      else
      {
        if (!this.dspDeallocatedBarHolder.IsShown)
          return;
        this.dspDeallocatedCanvas.Children.Remove((UIElement) this.dspDeallocatedBarHolder.Bar);
        this.dspDeallocatedBarHolder.IsShown = false;
      }
    }

    private void UpdateDspDeallocatedBarSize()
    {
      if (this.ChannelBarViewModel == null || !this.ChannelBarViewModel.DSPDeallocated.BoolLedState || this.dspDeallocatedBarHolder == null)
        return;
      this.dspDeallocatedBarHolder.Bar.SetValue(FrameworkElement.WidthProperty, (object) (this.ZoomMode ? ActionStackActivityQueue.s_dspDeallocatedControlZoomModeWidth : ActionStackActivityQueue.s_dspDeallocatedControlStdWidth));
      this.dspDeallocatedBarHolder.Bar.SetValue(FrameworkElement.HeightProperty, (object) (this.ZoomMode ? ActionStackActivityQueue.s_dspDeallocatedControlZoomModeHeight : ActionStackActivityQueue.s_dspDeallocatedControlStdHeight));
      this.dspDeallocatedBarHolder.Bar.SetValue(SelectionInfoActivityQueue.ZoomModeProperty, (object) this.ZoomMode);
    }

    private void SelectChannel()
    {
      PriroraAssert.Assert(Application.Current.MainWindow?.DataContext is BookmarkStreamActivityQueue);
      if (((BookmarkStreamActivityQueue) Application.Current.MainWindow.DataContext).OverviewScreenControlsLinkMode.Value == default (PathLinkMode))
      {
        XmlFileSiteActivityQueue viewModel = this.DataContext as XmlFileSiteActivityQueue;
        viewModel?.OverviewBarSelect.SendOn();
      }
      else
      {
        this.selectionManager.PerformManagedSelection((ISelectionStrip) this);
      }
    }

    private void OverviewChannelBar_OnGotFocus(object sender, RoutedEventArgs e)
    {
      this.SelectChannel();
    }

    private void OverviewChannelBar_OnPreviewTouchDown(object sender, TouchEventArgs e)
    {
      this.SelectChannel();
    }

    private void OverviewChannelBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (e.StylusDevice != null)
        return;
      this.SelectChannel();
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "5.0.13.0")]
    public void InitializeComponent()
    {
      if (this.contentLoaded)
        return;
      this.contentLoaded = true;
      Application.LoadComponent((object) this, new Uri("/OverviewScreen;component/controls/overviewchannelbar.xaml", UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "5.0.13.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          this.overviewChannelBar = (ActionStackActivityQueue) target;
          this.overviewChannelBar.GotFocus += new RoutedEventHandler(this.OverviewChannelBar_OnGotFocus);
          this.overviewChannelBar.PreviewTouchDown += new EventHandler<TouchEventArgs>(this.OverviewChannelBar_OnPreviewTouchDown);
          this.overviewChannelBar.MouseLeftButtonDown += new MouseButtonEventHandler(this.OverviewChannelBar_OnMouseLeftButtonDown);
          break;
        case 2:
          this.dspDeallocatedCanvas = (Canvas) target;
          break;
        case 3:
          this.metersRow = (RowDefinition) target;
          break;
        case 4:
          this.collapsibleRow1 = (RowDefinition) target;
          break;
        case 5:
          this.collapsibleRow2 = (RowDefinition) target;
          break;
        case 6:
          this.collapsibleRow3 = (RowDefinition) target;
          break;
        case 7:
          this.collapsibleRow4 = (RowDefinition) target;
          break;
        case 8:
          this.fixedRow1 = (RowDefinition) target;
          break;
        case 9:
          this.fixedRow2 = (RowDefinition) target;
          break;
        case 10:
          this.fixedRow3 = (RowDefinition) target;
          break;
        case 11:
          this.collapsibleRow5 = (RowDefinition) target;
          break;
        case 12:
          this.fixedRow4 = (RowDefinition) target;
          break;
        case 13:
          this.signalMeter = (DirectorySettingsActivityQueue) target;
          break;
        case 14:
          this.overviewButton1 = (OverviewButton) target;
          break;
        case 15:
          this.overviewButton2 = (OverviewButton) target;
          break;
        case 16:
          this.border1 = (Border) target;
          break;
        case 17:
          this.overviewButton3 = (OverviewButton) target;
          break;
        case 18:
          this.overviewButton4 = (OverviewButton) target;
          break;
        case 19:
          this.border2 = (Border) target;
          break;
        default:
          this.contentLoaded = true;
          break;
      }
    }
  }
}
