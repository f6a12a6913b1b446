/*
 * Drives a bar meter centred on 0 dB that extends up for positive and down for negative values,
 * covering each half with its own mask. A static DispatcherTimer, created by the first instance,
 * calls s_refreshTimer_Tick on subscribed instances. Each tick picks the entry whose dB value is
 * furthest from zero and shows it with no smoothing through UpdateMeterBar. The index and list
 * properties decide visibility, and the load, unload and visibility handlers attach or detach the
 * tick handler.
 */
using System.Collections.Generic;
using System.Windows;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace GUIFramework.Assigner.Meters;

/// <summary>
/// Handles bidirectional bar meter, i.e. a meterbar where 0dB is displayed in the center of the meter bar,
/// and where the meterbar can move in both directions.
/// </summary>
partial class BidirectionalMeterBar : MeterBarControl
{
    /// <summary>
    /// Shared timer driving the meter refresh.
    /// </summary>
    static System.Windows.Threading.DispatcherTimer? s_refreshTimer = null;

    /// <summary>
    /// Zero-based index of the monitored meter.
    /// </summary>
    private int _barNo;
    /// <summary>
    /// Currently displayed dB value, where 0.0 means centred, with both halves fully masked.
    /// </summary>
    private double _displayDbVal;
    private double _meterFill;
    private double _fillHeight;
    /// <summary>
    /// Mask heights last written to the positive and negative masks; a value of _halfBarHeight
    /// covers that half completely.
    /// </summary>
    private double _positiveBarValue;
    private double _negativeBarValue;
    /// <summary>
    /// Set when either mask value has changed, so the mask elements are written only when needed.
    /// </summary>
    private bool _barValuesChanged;
    private double _halfBarHeight;
    /// <summary>
    /// List of single meter bar information.
    /// </summary>
    private List<SingleMeterBarInfo> _meterBarInfos = new List<SingleMeterBarInfo>();
    private MeterDisplayType _displayType = MeterDisplayType.Bidirectional;

    /// <summary>
    /// Constructor.
    /// </summary>
    public BidirectionalMeterBar()
    {
        InitializeComponent();

        if (s_refreshTimer == null)
        {
            // The timer is shared by every instance of this class, runs at Send priority and is
            // not stopped in this class.
            s_refreshTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
            s_refreshTimer.Interval = System.TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs);
            s_refreshTimer.IsEnabled = true;
        }
	}

    /// <summary>
    /// Selects the meter that shall be displayed by this MeterControl.
    /// </summary>
    public static readonly System.Windows.DependencyProperty BarNoProperty = System.Windows.DependencyProperty.Register("BarNo",
        typeof(int), typeof(BidirectionalMeterBar), new System.Windows.UIPropertyMetadata(-1, OnBarNoPropertyChanged));

    static void OnBarNoPropertyChanged(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        BidirectionalMeterBar meterBarControl = (BidirectionalMeterBar)source;
        // Only caches the index; visibility and the display reset are checked again only when
        // SingleMeterBars is next set.
        meterBarControl._barNo = meterBarControl.BarNo;
    }

    /// <summary>
    /// Get/set zero-based index of the meter that shall be monitored by this
    /// meterbar.
    /// </summary>
    public int BarNo
    {
        get
        {
            return (int)GetValue(BarNoProperty);
        }
        set
        {
            SetValue(BarNoProperty, value);
        }
    }

    /// <summary>
    /// Dependency property declaration for SingleMeterBars.
    /// </summary>
    public static readonly System.Windows.DependencyProperty SingleMeterBarsProperty =
        System.Windows.DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>),
        typeof(BidirectionalMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

    static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        BidirectionalMeterBar meterBarControl = (BidirectionalMeterBar)source;
        meterBarControl._meterBarInfos.Clear();
        if (meterBarControl.SingleMeterBars == null)
        {
            meterBarControl.Visibility = Visibility.Collapsed;
            return;
        }

        // Copies the entries, so later edits to the bound list are ignored until the property is
        // set again; with the default BarNo of -1 the control stays collapsed.
        meterBarControl._meterBarInfos.AddRange(meterBarControl.SingleMeterBars.ToArray());
        if (meterBarControl._barNo < 0 || meterBarControl._barNo >= meterBarControl._meterBarInfos.Count)
        {
            meterBarControl.Visibility = Visibility.Collapsed;
            return;
        }

        meterBarControl._displayDbVal = 0.0;
        meterBarControl.UpdateMeterBar();
        meterBarControl.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Gets or sets the meter information for the meterbar.
    /// </summary>
    public List<SingleMeterBarInfo> SingleMeterBars
    {
        get
        {
            return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
        }
        set
        {
            SetValue(SingleMeterBarsProperty, value);
        }
    }

    private SingleMeterBarInfo? MeterInfo
    {
        get
        {
            if (_barNo >= 0 && _barNo < _meterBarInfos.Count)
            {
                return _meterBarInfos[_barNo];
            }

            return null;
        }
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // Each direction gets half the grid height, so 0 dB falls at the centre line.
        _halfBarHeight = meterGrid.ActualHeight / 2;
        UpdateMeterBar();
    }

    private void s_refreshTimer_Tick(object? sender, System.EventArgs? e)
    {
        double dbVal = 0.0;
        if (MeterInfo != null && IsVisible)
        {
            foreach (MeterEntry entry in MeterInfo.MeterEntries)
            {
                double rawVal = MeterSlots.GetRawMeterValue(entry);
                double val;
                // NaN and non-positive readings count as 0 dB, which never replaces the current
                // choice.
                if (double.IsNaN(rawVal) || rawVal <= 0.0)
                {
                    val = 0.0;
                }
                else
                {
                    val = 20.0 * System.Math.Log10(rawVal);
                }

                // Keeps the value with the larger magnitude, e.g. entries -12 dB and +6 dB display
                // -12 dB; on a tie the earlier entry stays.
                if (System.Math.Abs(dbVal) < System.Math.Abs(val))
                {
                    dbVal = val;
                }
            }
        }

        _displayDbVal = dbVal;
        UpdateMeterBar();
    }

    private void UpdateMeterBar()
    {
        _meterFill = MeterTableScale.GetMeterFill(_displayDbVal, _displayType);
        // Fill is clamped to the half height, and the mask covers what is left, e.g. half 50 and
        // fill 0.4 give fill 20 and mask ceil(30) = 30.
        _fillHeight = _meterFill * _halfBarHeight;
        if (_fillHeight > _halfBarHeight)
        {
            _fillHeight = _halfBarHeight;
        }

        if (_fillHeight < 0)
        {
            _fillHeight = 0;
        }

        double maskHeight = System.Math.Ceiling(_halfBarHeight - _fillHeight);
        // At exactly 0 dB both halves are fully masked, so nothing extends from the centre.
        if (_displayDbVal == 0.0)
        {
            _positiveBarValue = _halfBarHeight;
            _negativeBarValue = _halfBarHeight;
            _barValuesChanged = true;
        }
        else
        {
            bool isPositive = _displayDbVal > 0.0;
            // Only the active side gets the computed mask, and the other side is fully covered;
            // e.g. +dB with mask 30 sets positive 30 and negative 50. A side is rewritten only
            // when its stored mask differs.
            if (isPositive && maskHeight != _positiveBarValue)
            {
                _positiveBarValue = maskHeight;
                _negativeBarValue = _halfBarHeight;
                _barValuesChanged = true;
            }
            else if (!isPositive && maskHeight != _negativeBarValue)
            {
                _positiveBarValue = _halfBarHeight;
                _negativeBarValue = maskHeight;
                _barValuesChanged = true;
            }
        }

        if (_barValuesChanged)
        {
            positiveBarMask.Value = _positiveBarValue;
            negativeBarMask.Value = _negativeBarValue;
            _barValuesChanged = false;
        }
    }

    private void OnLoad(object sender, System.Windows.RoutedEventArgs e)
    {
        if (IsVisible)
        {
            // Resets to the centred state before subscribing, so a reloaded meter starts empty.
            _displayDbVal = 0.0;
            UpdateMeterBar();
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }
    }

    private void OnUnload(object sender, System.Windows.RoutedEventArgs e)
    {
        if (s_refreshTimer != null)
        {
            s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }
    }

    private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            // Becoming visible clears the display to centre before ticks resume.
            _displayDbVal = 0.0;
            UpdateMeterBar();
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }
        else if (s_refreshTimer != null)
        {
            s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }
    }
}
