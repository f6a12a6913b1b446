/*
 * Displays a scrolling or wiping spectrogram with one 1-pixel-high row per pixel of graph height,
 * plus a colour legend and a click or touch selection marker. Each row's colours come from a
 * horizontal gradient brush built from one dB value per visible slot and mapped through the
 * current heat map. The attached view model pushes its history into a SpectrogramPlotter, which
 * calls back into DrawRows, usually through the dispatcher. The queue of drawn dB arrays mirrors
 * the rows on screen, so the selection readout can look up the time and level under the marker.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using PRIRORA.Effects.ViewModels.Tools;
using PRIRORA.NetworkTypes;
using WpfCustomControls = PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Shared.Controls
{
  public partial class Spectrogram : FppoGraph, IPlotsSpectrogram, System.Windows.Markup.IComponentConnector
  {
    private const int NumPixelsPerRow = 1;

    private FftAnalyserViewModel m_vmFftAnalyser;
    /// <summary>
    /// Number of row containers currently in m_stkGraphRows; CheckRowsCount keeps it equal to the
    /// graph height in whole pixels.
    /// </summary>
    private int m_nRowsCount;
    /// <summary>
    /// In wipe mode, the index of the next row to overwrite; it wraps to 0 at m_nRowsCount.
    /// </summary>
    private int m_nCounterPosition;
    private HeatMap m_FreqHeatMap;
    private FftAnalyserDisplay m_FftAnalyserDisplay;
    private readonly SpectrogramPlotter m_SpectrogramPlotter;
    /// <summary>
    /// Per-slot band widths from SetSlotFreqPositions, indexed by slot number, so slot indices must
    /// stay below 320.
    /// </summary>
    private readonly double[] m_rgSlotWidths = new double[320];
    /// <summary>
    /// Shared rectangle drawn into each row; its height matches the 1-pixel row containers and its
    /// width follows the graph width.
    /// </summary>
    private Rect m_Rect = new Rect() { Height = 1.0 };
    /// <summary>
    /// One dB array per drawn row, oldest first, capped at m_nRowsCount entries so it mirrors the
    /// visible rows.
    /// </summary>
    private readonly Queue<double[]> m_queDrawnPoints = new Queue<double[]>();

    public Spectrogram()
    {
      // Must run first because every m_ element used below is created here.
      InitializeComponent();

      m_SpectrogramPlotter = new SpectrogramPlotter(this);
      // Gives the plotter the display field's initial value, before any PlotSource property change
      // has set it.
      m_SpectrogramPlotter.SetDisplay(m_FftAnalyserDisplay);

      m_grdGraph.SizeChanged += OnGraphSizeChanged;
      m_rvFreqLegend.SizeChanged += OnKeySizeChanged;

      m_recFreqLine.IsVisibleChanged += OnUserDisplayIsVisibleChanged;
      m_txtSelectionInfo.IsVisibleChanged += OnUserDisplayIsVisibleChanged;
      this.IsVisibleChanged += OnIsVisibleChanged;
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnLoaded;
      this.DataContextChanged += OnDataContextChanged;

      // Fills m_FreqHeatMap before anything calls GetBrushes or DrawFreqLegend.
      UpdateFreqLegend();
      // Before layout the graph's ActualHeight is usually 0, so no rows are created here;
      // OnGraphSizeChanged adds them once the size is known.
      CheckRowsCount();

      m_Rect.Width = GraphWidth;

      DrawSelectionMarker();

      AllocateViewModel(DataContext as FftAnalyserViewModel);
    }

    #region Properties

    public static readonly DependencyProperty PlotRightSourceProperty = DependencyProperty.Register("PlotRightSource", typeof(bool), typeof(Spectrogram), new PropertyMetadata(false, PlotSourceChanged));
    public static readonly DependencyProperty PlotSourceDifferenceProperty = DependencyProperty.Register("PlotSourceDifference", typeof(bool), typeof(Spectrogram), new PropertyMetadata(false, PlotSourceChanged));
    public static readonly DependencyProperty WipeProperty = DependencyProperty.Register("Wipe", typeof(bool), typeof(Spectrogram), new PropertyMetadata(false, WipeChanged));
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Spectrogram), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty UserSlotIndexProperty = DependencyProperty.Register("UserSlotIndex", typeof(int), typeof(Spectrogram), new PropertyMetadata(0, UserSlotIndexChanged));
    public static readonly DependencyProperty UserTimePositionProperty = DependencyProperty.Register("UserTimePosition", typeof(double), typeof(Spectrogram), new PropertyMetadata(0.0, UserTimePositionChanged));

    private static void PlotSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ((Spectrogram)obj).SetFreqLineVisibility();
    }

    private static void WipeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ((Spectrogram)obj).Wipe_Changed();
    }

    private static void UserSlotIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ((Spectrogram)obj).UserSlotIndex_Changed();
    }

    private static void UserTimePositionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ((Spectrogram)obj).UserTimePosition_Changed();
    }

    private double GraphHeight
    {
      get { return m_grdGraph.ActualHeight; }
    }

    private double GraphWidth
    {
      get { return m_grdGraph.ActualWidth; }
    }

    public bool PlotRightSource
    {
      get { return (bool)GetValue(PlotRightSourceProperty); }
      set { SetValue(PlotRightSourceProperty, value); }
    }

    public bool PlotSourceDifference
    {
      get { return (bool)GetValue(PlotSourceDifferenceProperty); }
      set { SetValue(PlotSourceDifferenceProperty, value); }
    }

    public bool Wipe
    {
      get { return (bool)GetValue(WipeProperty); }
      set { SetValue(WipeProperty, value); }
    }

    private void Wipe_Changed()
    {
      // Switching wipe off rotates the first m_nCounterPosition rows to the bottom, which are the
      // newest rows written in wipe mode, so the rows fall back into scrolling order, oldest at
      // the top. It also restores the opacity that the wipe fade had lowered.
      if (!Wipe)
      {
        DrawRow(m_nCounterPosition);
        m_nCounterPosition = 0;

        foreach (var rowElement in m_stkGraphRows.Children.OfType<WpfCustomControls.RectangleVisualContainer>())
        {
          rowElement.Opacity = 1.0;
        }
      }

      SetFreqStatusText();
    }

    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    public int UserSlotIndex
    {
      get { return (int)GetValue(UserSlotIndexProperty); }
      set { SetValue(UserSlotIndexProperty, value); }
    }

    private void UserSlotIndex_Changed()
    {
      SetFreqStatusText();
      DrawSelectionMarker();
    }

    public double UserTimePosition
    {
      get { return (double)GetValue(UserTimePositionProperty); }
      set { SetValue(UserTimePositionProperty, value); }
    }

    private void UserTimePosition_Changed()
    {
      SetFreqStatusText();
      DrawSelectionMarker();
    }


    #endregion

    #region Event handlers

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      AllocateViewModel(DataContext as FftAnalyserViewModel);
    }

    private void OnUnLoaded(object sender, RoutedEventArgs e)
    {
      AllocateViewModel(null);
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      AllocateViewModel(DataContext as FftAnalyserViewModel);
    }

    /// <summary>
    /// Swaps the view model's event subscriptions from the old instance to the new one and then
    /// pushes the new history, or null, to the plotter. Passing null on unload only detaches. The
    /// equality check keeps handlers from being added twice when Loaded and DataContextChanged
    /// report the same instance.
    /// </summary>
    private void AllocateViewModel(FftAnalyserViewModel value)
    {
      if (m_vmFftAnalyser == value)
      {
        return;
      }

      if (m_vmFftAnalyser != null)
      {
        m_vmFftAnalyser.CurrentDataSeriesFinished -= m_SpectrogramPlotter.FinaliseCurrentSeries;
        m_vmFftAnalyser.HistoryChanged -= Data_Changed;
      }

      m_vmFftAnalyser = value;

      if (m_vmFftAnalyser != null)
      {
        m_vmFftAnalyser.CurrentDataSeriesFinished += m_SpectrogramPlotter.FinaliseCurrentSeries;
        m_vmFftAnalyser.HistoryChanged += Data_Changed;
      }

      Data_Changed();
    }

    private void Data_Changed()
    {
      m_SpectrogramPlotter.SetHistory(m_vmFftAnalyser?.History);
    }

    private void OnUserDisplayIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      DrawSelectionMarker();
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (IsVisible)
      {
        // DrawRows ignores updates while hidden, so the whole history is redrawn when the control
        // becomes visible again.
        m_SpectrogramPlotter.ReloadEntireHistory();
      }
    }

    private void OnGraphMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      SetUserFreqTime(e.GetPosition(m_grdGraph));
    }

    private void OnGraphTouchDown(object sender, TouchEventArgs e)
    {
      SetUserFreqTime(e.GetTouchPoint(m_grdGraph).Position);
    }

    private void SetUserFreqTime(Point pos)
    {
      FftAnalyserViewModel vm = m_vmFftAnalyser;
      if (vm == null)
      {
        return;
      }

      // Maps X logarithmically over three decades starting at 20: x = 0 gives 20, x = GraphWidth
      // gives 20 × 1000 = 20000, and the midpoint gives 20 × 10^1.5 ≈ 632.
      vm.UserFreq.RequestSetInServer(Math.Pow(10.0, Math.Log10(20.0) + Math.Log10(1000.0) * pos.X / GraphWidth), default(RealValueLinkingMode?));

      double minTimeS = vm.UserTime.Value.Minimum;
      double maxTimeS = vm.UserTime.Value.Maximum;
      // Y is inverted, so the top edge requests the maximum time and the bottom edge the minimum.
      vm.UserTime.RequestSetInServer(minTimeS + (maxTimeS - minTimeS) * (1.0 - pos.Y / GraphHeight), default(RealValueLinkingMode?));
    }

    protected override void OnPlotSlotsChanged()
    {
      SetSlotFreqPositions();
    }

    private void OnGraphSizeChanged(object sender, SizeChangedEventArgs e)
    {
      CheckRowsCount();
      m_Rect.Width = GraphWidth;

      DrawSelectionMarker();
    }

    private void OnKeySizeChanged(object sender, SizeChangedEventArgs e)
    {
      DrawFreqLegend();
    }

    #endregion
    
    private void CheckRowsCount()
    {
      // One row per whole pixel of height; a 200.7-pixel-high graph gives 200 rows.
      int rowsCount = (int)(GraphHeight / 1.0);

      if (m_nRowsCount != rowsCount)
      {
        int i;
        if (m_nRowsCount < rowsCount)
        {
          for (i = m_nRowsCount; i < rowsCount; i++)
          {
            m_stkGraphRows.Children.Add(new WpfCustomControls.RectangleVisualContainer() { Height = 1.0 });
          }
        }
        else
        {
          // Trims rows from the end; the new count is smaller here, so the range is valid.
          m_stkGraphRows.Children.RemoveRange(rowsCount, m_nRowsCount - rowsCount);
        }

        m_nRowsCount = rowsCount;
        // The stored points no longer line up with the rows after a resize, so they are discarded.
        m_queDrawnPoints.Clear();

        // Spreads the history length over the rows; for example, a 10 s history on 200 rows gives
        // 50 ms per row. A zero row count is treated as 1 to avoid dividing by zero.
        m_SpectrogramPlotter.SetTimeResolution(TimeSpan.FromTicks(FftAnalyserViewModel.HistoryLength.Ticks / (m_nRowsCount == 0 ? 1 : m_nRowsCount)));
      }
    }

    /// <summary>
    /// Each slot's band reaches to the midpoint between its own plotted position and the next
    /// slot's, and the last slot takes whatever width is left. For example, positions 0, 0.2 and
    /// 0.5 give widths 0.1 and 0.25, and the last width is GraphWidth − 0.35.
    /// </summary>
    private void SetSlotFreqPositions()
    {
      double cumulativePlottedWidth = 0.0;
      double nextRowX = GetXPlotValue(FirstVisibleSlot, 1.0);
      for (int i = FirstVisibleSlot; i <= LastVisibleSlot; i++)
      {
        double rectWidth;
        if (i < LastVisibleSlot)
        {
          double followingRowX = GetXPlotValue(i + 1, 1.0);
          rectWidth = 0.5 * (followingRowX + nextRowX) - cumulativePlottedWidth;
          nextRowX = followingRowX;
          cumulativePlottedWidth += rectWidth;
        }
        else
        {
          rectWidth = GraphWidth - cumulativePlottedWidth;
        }

        m_rgSlotWidths[i] = rectWidth;
      }
    }

    private void SetFreqLineVisibility()
    {
      // The difference display takes precedence over the right-source flag, and the centre/left
      // display is the fallback.
      FftAnalyserDisplay display = PlotSourceDifference ? FftAnalyserDisplay.RightLeftDifference : PlotRightSource ? FftAnalyserDisplay.Right : FftAnalyserDisplay.CentreLeft;
      // The plotter and legend are touched only on a real change, because both redraw.
      if (m_FftAnalyserDisplay != display)
      {
        m_FftAnalyserDisplay = display;
        m_SpectrogramPlotter.SetDisplay(display);
        UpdateFreqLegend();
      }
    }

    private void UpdateFreqLegend()
    {
      m_FreqHeatMap = FftAnalyserViewModel.GetHeatMap(m_FftAnalyserDisplay);
      double minDb = m_FreqHeatMap.MinValue;
      double maxDb = m_FreqHeatMap.MaxValue;
      // The format puts a "+" on positive values, "-" on negative ones and "0" on zero, all
      // rounded to whole dB. For example, a range of −96 to 0 labels the 87.5% mark as "-12".
      string labelFormat = "+#;-#;0";
      m_txt100p0.Text = maxDb.ToString(labelFormat);
      m_txt87p5.Text = (minDb + (maxDb - minDb) * 0.875).ToString(labelFormat);
      m_txt75p0.Text = (minDb + (maxDb - minDb) * 0.75).ToString(labelFormat);
      m_txt62p5.Text = (minDb + (maxDb - minDb) * 0.625).ToString(labelFormat);
      m_txt50p0.Text = (minDb + (maxDb - minDb) * 0.5).ToString(labelFormat);
      m_txt37p5.Text = (minDb + (maxDb - minDb) * 0.375).ToString(labelFormat);
      m_txt25p0.Text = (minDb + (maxDb - minDb) * 0.25).ToString(labelFormat);
      m_txt12p5.Text = (minDb + (maxDb - minDb) * 0.125).ToString(labelFormat);
      m_txt0p0.Text = minDb.ToString(labelFormat);
      DrawFreqLegend();
    }

    public bool IsAbleToPlot()
    {
      return IsVisible;
    }

    public void ClearPlot()
    {
      // Queued on the control's dispatcher, so it can be called from another thread; the clear
      // runs asynchronously at the highest priority.
      Dispatcher.BeginInvoke(new System.Action(ClearGraph), DispatcherPriority.Send);
    }

    private void ClearGraph()
    {
      foreach (var rowElement in m_stkGraphRows.Children.OfType<WpfCustomControls.RectangleVisualContainer>())
      {
        rowElement.Clear();
        rowElement.Opacity = 1.0;
      }

      m_queDrawnPoints.Clear();

      m_nCounterPosition = 0;

      SetFreqStatusText();
    }

    private WpfCustomControls.RectangleVisualContainer GetGraphRect(int rowPos)
    {
      if (rowPos < 0 || rowPos >= m_stkGraphRows.Children.Count)
      {
        return null;
      }

      WpfCustomControls.RectangleVisualContainer graphRect = m_stkGraphRows.Children[rowPos] as WpfCustomControls.RectangleVisualContainer;
      return graphRect;
    }

    public void DrawRows(int numRows, double[] dbVals, bool restoring)
    {
      if (IsVisible)
      {
        // Updates arriving while the control is hidden are dropped; OnIsVisibleChanged reloads the
        // whole history when it becomes visible.
        Dispatcher.BeginInvoke(new Action(() => DrawRow2(numRows, dbVals, restoring)), DispatcherPriority.Send);
      }
    }

    private void DrawRow2(int numRows, double[] dbVals, bool restoring)
    {
      // One brush is built per call and reused for every one of the numRows rows.
      Brush rowBrush = GetBrushes(dbVals);
      for (int i = 0; i < numRows; i++)
      {
        WpfCustomControls.RectangleVisualContainer nextVisual;

        // In wipe mode, rows stay in place and the write position cycles. When restoring history,
        // rows scroll as in normal mode instead.
        if (Wipe)
        {
          if (restoring)
          {
            nextVisual = DrawRow(1);
          }
          else
          {
            nextVisual = GetGraphRect(m_nCounterPosition);
            const double counterWidthHz = 378.0;
            // Integer arithmetic: 378 rows give 12 fade rows, and fewer than 32 rows give 0, so
            // the fade loop does not run.
            int blurRows = m_nRowsCount * 12 / (int)counterWidthHz;

            double blurStep = 1.0 / blurRows;
            // The rows just ahead of the write position fade in from 0 for the next row to be
            // written up to (blurRows−1)/blurRows, wrapping past the bottom to the top.
            for (int rowI = 1; rowI <= blurRows; rowI++)
            {
              int rowNumber = m_nCounterPosition + rowI;
              if (rowNumber >= m_nRowsCount)
              {
                rowNumber -= m_nRowsCount;
              }

              WpfCustomControls.RectangleVisualContainer rectListItem = GetGraphRect(rowNumber);
              if (rectListItem != null)
              {
                rectListItem.Opacity = (rowI - 1) * blurStep;
              }
            }

            if (nextVisual != null)
            {
              nextVisual.Opacity = 1.0;
            }

            if (++m_nCounterPosition >= m_nRowsCount)
            {
              m_nCounterPosition = 0;
            }
          }
        }
        else
        {
          nextVisual = DrawRow(1);
        }

        nextVisual?.Draw(m_Rect, rowBrush, null);

        // Appends one entry per drawn row, even when all numRows rows share the same array, so the
        // queue indices stay aligned with rows.
        m_queDrawnPoints.Enqueue(dbVals);
        if (m_queDrawnPoints.Count > m_nRowsCount)
        {
          m_queDrawnPoints.Dequeue();
        }

        SetFreqStatusText();
      }
    }

    private Brush GetBrushes(double[] db)
    {
      // Each slot gets two stops of the same colour at its start and end offsets, producing flat
      // bands with hard edges instead of blended colours. db is indexed by slot number, so it must
      // cover LastVisibleSlot.
      LinearGradientBrush line = new LinearGradientBrush()
      {
        MappingMode = BrushMappingMode.RelativeToBoundingBox,
        StartPoint = new Point(0.0, 0.0),
        EndPoint = new Point(1.0, 0.0)
      };
      double cumulativePointWidths = 0.0;
      for (int i = FirstVisibleSlot; i <= LastVisibleSlot; i++)
      {
        Color nextC = m_FreqHeatMap.GetColour(db[i]);
        line.GradientStops.Add(new GradientStop(nextC, cumulativePointWidths));
        cumulativePointWidths += m_rgSlotWidths[i];
        line.GradientStops.Add(new GradientStop(nextC, cumulativePointWidths));
      }

      return line;
    }

    /// <summary>
    /// Scrolls by moving the top row container to the bottom num times and returns the last one
    /// moved, which becomes the newest row. It returns null when there are no rows.
    /// </summary>
    private WpfCustomControls.RectangleVisualContainer DrawRow(int num)
    {
      WpfCustomControls.RectangleVisualContainer nextVisual = null;
      for (int r = 0; r < num; r++)
      {
        nextVisual = GetGraphRect(0);
        if (nextVisual != null)
        {
          m_stkGraphRows.Children.RemoveAt(0);
          m_stkGraphRows.Children.Add(nextVisual);
        }
      }

      return nextVisual;
    }

    private void DrawFreqLegend()
    {
      double height = m_rvFreqLegend.ActualHeight;
      double width = m_rvFreqLegend.ActualWidth;
      Rect rcLegend = new Rect()
      {
        Height = height,
        Width = width
      };

      // Runs bottom to top, so the minimum dB is at the bottom of the legend.
      LinearGradientBrush brushLegend = new LinearGradientBrush()
      {
        MappingMode = BrushMappingMode.RelativeToBoundingBox,
        StartPoint = new Point(0.0, 1.0),
        EndPoint = new Point(0.0, 0.0)
      };
      double db = m_FreqHeatMap.MinValue;
      // One flat band per pixel of legend height; for example, a 120 dB range over 100 pixels
      // steps 1.2 dB per band.
      double dbInc = (m_FreqHeatMap.MaxValue - m_FreqHeatMap.MinValue) / height;
      double cumulativeHeight = 0.0;
      double heightInc = 1.0 / height;
      for (int p = 0; (double)p < height; p++)
      {
        Color nextC = m_FreqHeatMap.GetColour(db);
        brushLegend.GradientStops.Add(new GradientStop(nextC, cumulativeHeight));
        cumulativeHeight += heightInc;
        brushLegend.GradientStops.Add(new GradientStop(nextC, cumulativeHeight));
        db += dbInc;
      }

      m_rvFreqLegend.Draw(rcLegend, brushLegend, null);
    }

    private string GetSlotString(int slot)
    {
      FftAnalyserViewModel vm = m_vmFftAnalyser;

      if (vm?.SlotFreqLabels != null && slot >= 0 && slot < vm.SlotFreqLabels.Count)
      {
        return vm.SlotFreqLabels[slot];
      }
      else
      {
        return string.Empty;
      }
    }

    private void DrawSelectionMarker()
    {
      SetFreqLinePosition();
      SetTextBlockPositions();
    }

    private void SetFreqLinePosition()
    {
      double x = GetXPlotValue(UserSlotIndex, GraphWidth);
      double y = GraphHeight * (1.0 - UserTimePosition);
      double halfLineWidth = 0.5 * m_recFreqLine.ActualWidth;
      double halfLineHeight = 0.5 * m_recFreqLine.ActualHeight;
      // Centres the marker on the selected point and rounds its offsets to whole pixels.
      m_recFreqLine.Margin = new Thickness(Math.Round(x - halfLineWidth), Math.Round(y - halfLineHeight), 0.0, 0.0);
    }

    private void SetTextBlockPositions()
    {
      double freqLineLeftPos = m_recFreqLine.Margin.Left;
      double freqLineRightPos = freqLineLeftPos + m_recFreqLine.ActualWidth;
      
      double textHeight = m_txtSelectionInfo.ActualHeight;
      double textWidth = m_txtSelectionInfo.ActualWidth;

      // Centres the text vertically on the marker and keeps it at least 2 pixels inside the top
      // and bottom edges.
      double topPosition = m_recFreqLine.Margin.Top - 0.5 * (textHeight - m_recFreqLine.ActualHeight);
      if (topPosition < 2.0)
      {
        topPosition = 2.0;
      }
      else if (topPosition > GraphHeight - 2.0 - textHeight)
      {
        topPosition = GraphHeight - 2.0 - textHeight;
      }

      // The text sits 4 pixels right of the marker unless it would then come within 8 pixels of
      // the right edge, in which case it goes 4 pixels to the left.
      bool leftTextIsLeft = freqLineRightPos < GraphWidth - textWidth - 8.0;

      double leftPosition = leftTextIsLeft ? freqLineRightPos + 4.0 : freqLineLeftPos - 4.0 - textWidth;

      m_txtSelectionInfo.Margin = new Thickness(leftPosition, topPosition, 0.0, 0.0);
    }

    /// <summary>
    /// Converts the marker height into a row age, then into a queue index. At the bottom (position
    /// 0) it gives age 0, the newest row. In wipe mode the age counts back from the last written
    /// row with wrap-around. For example, with 100 rows, m_nCounterPosition 30 and the marker on
    /// row 50, the age is 29 − 50 + 100 = 79.
    /// </summary>
    private void GetHistoryPoints(out double? timeS, out double? freq)
    {
      if (m_nRowsCount <= 0)
      {
        timeS = null;
        freq = null;
        return;
      }
      
      int backRow = (int)Math.Round((1.0 - UserTimePosition) * (m_nRowsCount - 1));
      int qIdx = (Wipe ? m_nCounterPosition - 1 : m_nRowsCount - 1) - backRow;
      if (qIdx < 0)
      {
        qIdx += m_nRowsCount;
      }

      int dymGraphLength = m_queDrawnPoints.Count;
      int mpaIdx = dymGraphLength - 1 - qIdx;
      // ElementAtOrDefault gives null when that row has not been drawn since the last clear or
      // resize, and then both outputs stay null.
      double[] dbPoints = m_queDrawnPoints.ElementAtOrDefault(mpaIdx);
      if (dbPoints == null)
      {
        timeS = null;
        freq = null;
        return;
      }

      // Time is reported as a negative age in seconds, one time-resolution step per row.
      timeS = -m_SpectrogramPlotter.TimeResolution.TotalSeconds * qIdx;
      freq = dbPoints[UserSlotIndex];
    }

    private void SetFreqStatusText()
    {
      // Builds three lines: slot label, time in seconds, and level in dB. The unit suffixes appear
      // even when no value is available.
      string statusText = GetSlotString(UserSlotIndex) + Environment.NewLine;

      double? timeS;
      double? mpa;
      GetHistoryPoints(out timeS, out mpa);

      if (timeS != null)
      {
        statusText += timeS.Value.ToString("F1");
      }

      statusText += "s" + Environment.NewLine;

      if (mpa != null)
      {
        statusText += double.IsNegativeInfinity(mpa.Value) ? "-∞" : double.IsPositiveInfinity(mpa.Value) ? "∞" : mpa.Value.ToString("F1");
      }

      statusText += "dB";

      m_txtSelectionInfo.Text = statusText;
    }
  }
}
