/*
 * Draws an aux bus's level bar, pan/width bar and pre/post-fader feed mark on its own
 * DrawingVisual, on top of what the base bus button draws. When the data context becomes an
 * AuxButtonControlViewModel, the level and pan/width parameters go to two calculators, and the
 * control subscribes to feed point, in/out, touch and colour events. Each value change ends in
 * RedrawBars, which rebuilds the whole visual from the calculators' current outputs. Colour
 * changes rebuild the cached brushes first. When the bus is out, bars use greyscale variants. The
 * touch glow combines the base touched/pressed state with the view model's bus-control-touched
 * flag.
 */
using System;
using System.Windows;
using PRIRORA.ChannelView.ViewModels.Common;
using PRIRORA.GUIFramework.Assigner.Converters;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Auxes;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.Buses
{
    using System.Windows.Media;

    public class AuxBusSelectorButton : BusSelectorButton
    {
        #region Colour Brushes

        /// <summary>
        /// Fill for the part of the level bar where the effective value lies above the bar value; a
        /// greyscale copy is made per draw when the bus is out.
        /// </summary>
        private static readonly SolidColorBrush s_auxPlusVcaBrush = new SolidColorBrush(Colors.Cyan);

        /// <summary>
        /// Fill for the part of the level bar where the effective value lies below the bar value,
        /// drawn over the bar's right end.
        /// </summary>
        private static readonly SolidColorBrush s_auxMinusVcaBrush =
            new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0x59, 0x57));

        /// <summary>
        /// White fill for the zero mark when the bar sits at zero, and the source of the zero mark
        /// pen.
        /// </summary>
        private static readonly SolidColorBrush s_zeroMark =
            new SolidColorBrush(Colors.White);

        #endregion

        /// <summary>
        /// Separate from the base class's private visual; every RedrawBars call replaces its entire
        /// content.
        /// </summary>
        private readonly DrawingVisual _displayVisual = new DrawingVisual();
        /// <summary>
        /// Supplies the level bar proportion, the zero position and the effective value; its
        /// ParamsChanged event triggers a redraw.
        /// </summary>
        private readonly LevelBarParamsCalculator _levelCalculator = new LevelBarParamsCalculator();
        private readonly PanWidthBarParamsCalculator _panAndWidthCalculator = new PanWidthBarParamsCalculator();
        
        #region DIMENSIONS

        /// <summary>
        /// Vertical positions measured from the control's top edge; the pan bar sits above the
        /// level bar.
        /// </summary>
        private const double LevelBarYOffset = 20;
        private const double PanBarYOffset = 13;

        private const double LevelBarAreaHeight = 6;
        private const double PanBarAreaHeight = 3;
        /// <summary>
        /// Both bars share this width and are centred horizontally through BarXOffset.
        /// </summary>
        private const double BarAreaWidth = 59;
        private const double BarMarkWidthLarge = 3;
        // The zero mark in inactive state needs to be a bit smaller
        private const double InactiveZeroMarkWidth = 1;

        // The zero mark in active state needs to be a bit wider
        private const double ActiveZeroMarkWidth = 2;

        /// <summary>
        /// Centres the bars in the control, e.g. Width 79 gives 39.5 - 29.5 = 10.
        /// </summary>
        private double BarXOffset => Width/2 - BarAreaWidth/2;
        private const double PanBarMinWidth = 2;

        /// <summary>
        /// Used as a positive offset for outline colours and a negative offset for the pan fill.
        /// </summary>
        private const int BrightnessDiff = 40;
        /// <summary>
        /// Brightness shift used for dimmed drawing when the bus is out.
        /// </summary>
        private const int GreyScaleBrightness = -100;

        /// <summary>
        /// Cached by OnMainColourChanged and null until an aux view model has been set.
        /// </summary>
        private Brush _inactiveLevelBrush;
        private Brush _activeLevelBrush;
        private Brush _activePanBrush;
        private Brush _disabledPanBrush;

        /// <summary>
        /// Current aux view model, or null when the data context is of another type; its handlers
        /// are removed before it is replaced.
        /// </summary>
        private AuxButtonControlViewModel _auxVm;

        /// <summary>
        /// The base constructor runs first, so its visual is added before this one; the calculator
        /// subscriptions live as long as the control.
        /// </summary>
        public AuxBusSelectorButton()
            : base()
        {
            AddChild(_displayVisual);

            _levelCalculator.ParamsChanged += OnAnyVmParameterValueChanged;
            _panAndWidthCalculator.ParamsChanged += OnAnyVmParameterValueChanged;

            // Lets the glow be restored when the control reappears while the bus control is
            // touched.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion

        /// <summary>
        /// Calls base first so the base view model used by BusIsIn is current before any redraw
        /// here, then detaches every handler from the old aux view model and clears the calculators
        /// so an old view model can no longer trigger redraws.
        /// </summary>
        protected override void OnButtonDataContextChanged(object dataContext)
        {
            base.OnButtonDataContextChanged(dataContext);

            if (_auxVm != null)
            {
                _auxVm.InOut.BoolLedStateChanged -= OnAnyVmParameterValueChanged;
                _auxVm.BusControlIsTouchedChanged -= OnBusControlIsTouchedChanged;
                _auxVm.FeedPoint.FeedRelativeToFaderChanged -= OnAnyVmParameterValueChanged;

                _auxVm.Level.MainColourChanged -= OnMainColourChanged;

                _auxVm = null;

                _levelCalculator.SetViewModel(null);
                _panAndWidthCalculator.SetViewModels(null, null);
            }

            if (dataContext is AuxButtonControlViewModel auxVm)
            {
                _auxVm = auxVm;

                _levelCalculator.SetViewModel(auxVm.Level);
                _panAndWidthCalculator.SetViewModels(auxVm.Pan, auxVm.Width);

                _auxVm.FeedPoint.FeedRelativeToFaderChanged += OnAnyVmParameterValueChanged;
                _auxVm.BusControlIsTouchedChanged += OnBusControlIsTouchedChanged;

                _auxVm.InOut.BoolLedStateChanged += OnAnyVmParameterValueChanged;

                auxVm.Level.MainColourChanged += OnMainColourChanged;
                // Builds the brushes from the new view model's colour and draws the bars right
                // away, without waiting for a change event.
                OnMainColourChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads DataContext rather than _auxVm; when it is not an aux view model the brushes keep
        /// their old values, but RedrawBars still runs.
        /// </summary>
        private void OnMainColourChanged(object sender, EventArgs e)
        {
            if (DataContext is AuxButtonControlViewModel auxVm)
            {
                // Also serves as the background of the pan bar.
                _inactiveLevelBrush = Application.Current.FindResource("LevelBarBackgroundBrush") as Brush;

                _activeLevelBrush = GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrush(
                    auxVm.Level.MainColour);

                // The pan fill is always a darkened grey, independent of the bus's main colour.
                _activePanBrush =
                    GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrush(LedColourType.GREY, -BrightnessDiff);

                _disabledPanBrush = Application.Current.FindResource("InvertedWidthBarEdgeBrush") as Brush;
            }

            RedrawBars();
        }

        private void OnBusControlIsTouchedChanged(object sender, EventArgs eventArgs)
        {
            UpdateTouchGlow();
        }

        private void OnAnyVmParameterValueChanged(object sender, EventArgs eventArgs)
        {
            RedrawBars();
        }

        /// <summary>
        /// Only acts when the control becomes visible while the bus control is touched; otherwise
        /// the glow stays as it is.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(IsVisible)
            {
                if (_auxVm?.BusControlTouched ?? false)
                {
                    UpdateTouchGlow();
                }
            }
        }

        /// <summary>
        /// The non-short-circuit | on two bools gives the same result as ||; the glow is on if
        /// either source is active.
        /// </summary>
        protected override void UpdateTouchGlow()
        {
            bool glowOutputFromBusControlTouched = _auxVm?.BusControlTouched ?? false;

            SetTouchGlow(TouchedOrPressed | glowOutputFromBusControlTouched);
        }

        /// <summary>
        /// RenderOpen discards the previous drawing, so with no aux view model the visual ends up
        /// empty; later draws paint over earlier ones.
        /// </summary>
        private void RedrawBars()
        {
            using (DrawingContext context = _displayVisual.RenderOpen())
            {
                if (_auxVm != null)
                {
                    // Aux Marks
                    DrawFeedPointMark(context);

                    // Main Aux Bar
                    DrawLevelBar(context);

                    // Pan/Width Bar
                    DrawPanBar(context);
                }

                context.Close();
            }
        }

        /// <summary>
        /// PreFader draws the mark at x 5 and PostFader at x 75; any other feed value draws
        /// nothing. With the bus out, _activeLevelBrush must be a SolidColorBrush for the cast to
        /// succeed.
        /// </summary>
        private void DrawFeedPointMark(DrawingContext context)
        {
            int markStrokeWidth = 4;
            if (_auxVm.FeedPoint.FeedRelativeToFader == BusFeedRelativeToFader.PreFader)
            {
                if (BusIsIn)
                {
                    Pen markOutline = new Pen(GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrush(_auxVm.Level.MainColour, BrightnessDiff), 1);
                    context.DrawRectangle(_activeLevelBrush, markOutline, new Rect(5, LevelBarYOffset, markStrokeWidth, LevelBarAreaHeight));
                }
                else
                {
                    SolidColorBrush greyBrush = MakeGreyScaleBrush((SolidColorBrush) _activeLevelBrush, GreyScaleBrightness);
                    Pen greyOutline = new Pen(GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrushGreyScale(_auxVm.Level.MainColour,-60, 1), 1);
                    context.DrawRectangle(greyBrush, greyOutline, new Rect(5, LevelBarYOffset, markStrokeWidth, LevelBarAreaHeight));
                }
            }
            else if (_auxVm.FeedPoint.FeedRelativeToFader == BusFeedRelativeToFader.PostFader)
            {
                if (BusIsIn)
                {
                    Pen markOutline = new Pen(GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrush(_auxVm.Level.MainColour, BrightnessDiff), 1);

                    context.DrawRectangle(_activeLevelBrush, markOutline, new Rect(75, LevelBarYOffset, markStrokeWidth, LevelBarAreaHeight));
                }
                else
                {
                    SolidColorBrush greyBrush = MakeGreyScaleBrush((SolidColorBrush) _activeLevelBrush, GreyScaleBrightness);
                    Pen greyOutline = new Pen(GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrushGreyScale(_auxVm.Level.MainColour, -60, 1), 1);

                    context.DrawRectangle(greyBrush, greyOutline, new Rect(75, LevelBarYOffset, markStrokeWidth, LevelBarAreaHeight));
                }
            }
        }

        /// <summary>
        /// Shifts each channel by brightness, clamped to 0..255, then replaces all three with their
        /// average and keeps alpha. A null brush returns null. Example: Cyan (0,255,255) with -100
        /// becomes (0,155,155), and the grey is 310/3 = 103.
        /// </summary>
        private SolidColorBrush MakeGreyScaleBrush(SolidColorBrush brush, int brightness)
        {
            SolidColorBrush solidColorBrush = brush;

            if (solidColorBrush == null)
            {
                return null;
            }

            Color color = solidColorBrush.Color;

            color.R = AdjustBrightness(color.R);
            color.G = AdjustBrightness(color.G);
            color.B = AdjustBrightness(color.B);

            // The sum is computed as int, so it cannot overflow a byte; integer division
            // truncates.
            byte gray = (byte)((color.R + color.G + color.B) / 3);
            color.R = gray;
            color.G = gray;
            color.B = gray;

            return new SolidColorBrush(color);

            byte AdjustBrightness(byte input)
            {
                int result = input + brightness;

                if (result > 255)
                {
                    return (byte) 255;
                }

                return result < 0 ? (byte) 0 : (byte) result;
            }
        }

        /// <summary>
        /// Draws nothing unless the calculator output is valid. Layers are drawn in this order:
        /// background, bar, VCA segment, zero mark, outline, then the tall zero mark, so each later
        /// layer stays visible above the earlier ones.
        /// </summary>
        private void DrawLevelBar(DrawingContext context)
        {
            if (_levelCalculator.VmOutputValid == OutputValidity.VALID)
            {
                double barWidth = _levelCalculator.BarWidthProportion*BarAreaWidth;
                double barX = BarXOffset;
                double barY = LevelBarYOffset;
                SolidColorBrush solidColorBrush;
                Pen outline;
                SolidColorBrush zeroMarkBrush;
                Pen zeroMarkPen;
                SolidColorBrush vcaPlusBrush, vcaMinusBrush;

                if (BusIsIn)
                {
                    solidColorBrush =
                        _levelCalculator.VmInputValid == InputValidity.VALID
                        ? (SolidColorBrush) GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrush(_auxVm.Level.MainColour)
                        : (SolidColorBrush) GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrushGreyScale(_auxVm.Level.MainColour, GreyScaleBrightness, 0.5);

                    outline = new Pen(GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrush(_auxVm.Level.MainColour, BrightnessDiff), 1);

                    zeroMarkBrush = (SolidColorBrush) GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrush(_auxVm.Level.MainColour, -40);
                    zeroMarkPen = new Pen(s_zeroMark, 1);

                    vcaPlusBrush = s_auxPlusVcaBrush;
                    vcaMinusBrush = s_auxMinusVcaBrush;
                }
                else
                {
                    solidColorBrush = (SolidColorBrush) GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrushGreyScale(_auxVm.Level.MainColour, GreyScaleBrightness, 1);

                    outline = new Pen(GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrushGreyScale(_auxVm.Level.MainColour, -60, 1), 1);

                    zeroMarkBrush = (SolidColorBrush) GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrushGreyScale(_auxVm.Level.MainColour, -140, 1);
                    zeroMarkPen = new Pen(MakeGreyScaleBrush(s_zeroMark, GreyScaleBrightness), 1);

                    vcaPlusBrush = MakeGreyScaleBrush(s_auxPlusVcaBrush, -60);
                    vcaMinusBrush = MakeGreyScaleBrush(s_auxMinusVcaBrush, 20);
                }

                // Initial Level Bar Background Rectangle, whose colour fill changes when channel is toggled Main In/Out
                context.DrawRectangle(_inactiveLevelBrush, null, new Rect(barX, barY, BarAreaWidth, LevelBarAreaHeight));

                // Level Bar Rectangle
                context.DrawRectangle(solidColorBrush, null, new Rect(barX, barY, barWidth, LevelBarAreaHeight));

                // Zero Mark Pen
                Pen zeroMarkOutline = _levelCalculator.EffectiveValueAtZero ? zeroMarkPen : null;

                // Zero Mark Width Size
                double zeroMarkWidth = _levelCalculator.EffectiveValueAtZero ? ActiveZeroMarkWidth : InactiveZeroMarkWidth;

                // Zero Mark X Position
                double zeroMarkX = barX + 
                               _levelCalculator.ZeroPosition*BarAreaWidth -
                               zeroMarkWidth/2;
                
                // VCA Rectangle
                if (_levelCalculator.EffectiveValueProportion != null && _levelCalculator.EffectiveValueDiffers)
                {
                    // The VCA segment spans from the bar's end to the effective position. Example:
                    // barX 10, bar proportion 0.5 gives barWidth 29.5. An effective proportion of
                    // 0.7 gives effectiveX 51.3 and vcaWidth 11.8 at x 39.5, drawn with the plus
                    // brush.
                    SolidColorBrush vcaBrush = vcaPlusBrush;

                    double effectiveX = barX + (double)_levelCalculator.EffectiveValueProportion * BarAreaWidth;
                    double vcaWidth = effectiveX - barWidth - barX;
                    double vcaX = barX + barWidth;

                    // When the effective value is below the bar, e.g. effective proportion 0.3,
                    // effectiveX is 27.7 and the width is -11.8; the segment is flipped to start
                    // at effectiveX and uses the minus brush.
                    if (vcaWidth < 0)
                    {
                        vcaWidth = Math.Abs(vcaWidth);
                        vcaX = effectiveX;
                        vcaBrush = vcaMinusBrush;
                    }
                    
                    context.DrawRectangle(vcaBrush, null, new Rect(vcaX, barY, vcaWidth, LevelBarAreaHeight));
                }

                // Zero Mark
                if (_levelCalculator.BarIsAtZeroPostion)
                {
                    // White fill when the bar itself sits at zero; otherwise the darker
                    // main-colour fill. The outline appears only when the effective value is at
                    // zero.
                    context.DrawRectangle(s_zeroMark, zeroMarkOutline, new Rect(zeroMarkX, barY, zeroMarkWidth, LevelBarAreaHeight));
                }
                else
                {
                    context.DrawRectangle(zeroMarkBrush, zeroMarkOutline, new Rect(zeroMarkX, barY, zeroMarkWidth, LevelBarAreaHeight));
                }

                // Outline
                context.DrawRectangle(null, outline, new Rect(barX, barY, BarAreaWidth, LevelBarAreaHeight));

                // Zero Mark Effective At Zero
                if (_levelCalculator.EffectiveValueAtZero)
                {
                    // Eight units tall starting one unit above the bar, so it overlaps the outline
                    // by one unit at the top and bottom of the six-unit bar.
                    context.DrawRectangle(zeroMarkBrush, zeroMarkOutline, new Rect(zeroMarkX, barY-1, zeroMarkWidth, 8));
                }
            }
        }

        /// <summary>
        /// The pan bar is drawn only when the bus is in and the calculator output is valid;
        /// otherwise its area stays empty.
        /// </summary>
        private void DrawPanBar(DrawingContext context)
        {
            if (BusIsIn && _panAndWidthCalculator.OutputValid == OutputValidity.VALID)
            {
                Pen outline =
                    new Pen(
                        GUIUtils.LedColourToFillBrushConverter.ConvertToSolidBrush(LedColourType.GREY, BrightnessDiff),
                        1);

                // Pan Bar Rectangle
                double barY = PanBarYOffset;
                context.DrawRectangle(_inactiveLevelBrush, null, new Rect(BarXOffset, barY, BarAreaWidth, PanBarAreaHeight));

                // Pan Position/Width Rectangle
                double panWidth = _panAndWidthCalculator.WidthActive
                    ? BarAreaWidth*_panAndWidthCalculator.WidthProportion
                    : PanBarMinWidth;
                // Centres the segment on the pan position, e.g. with width inactive the width is
                // 2, and pan 0.5 with BarXOffset 10 gives 10 + 29.5 - 1 = 38.5.
                double panBarX = BarXOffset + _panAndWidthCalculator.PanPosition*BarAreaWidth - panWidth/2;
                // Segments no wider than 6 units get no inner inverted area.
                bool panWidthIsExtreme = (panWidth <= (PanBarMinWidth*3));
                // With inverted width the whole segment is first filled with the disabled brush,
                // and the inner part is painted over it below.
                context.DrawRectangle(_panAndWidthCalculator.InvertedWidth ? _disabledPanBrush : _activePanBrush,
                                null, 
                                new Rect(panBarX, barY, panWidth, PanBarAreaHeight));
                // Inverted Pan Area
                if (_panAndWidthCalculator.InvertedWidth && !panWidthIsExtreme)
                {
                    // The inner part is narrower by 6 and inset by 3, leaving 3-unit edges on both
                    // sides, e.g. a segment 20 wide gets an inner area 14 wide at panBarX + 3.
                    panWidth = Math.Abs(panWidth -(PanBarMinWidth * 3));
                    context.DrawRectangle(_activePanBrush,
                        null,
                        new Rect(panBarX + BarMarkWidthLarge, barY, panWidth, PanBarAreaHeight));
                }
                // Zero Mark
                if (_panAndWidthCalculator.PanIsAtCentre)
                {
                    // The centre mark is 3 units wide and centred in the bar, whatever the pan
                    // segment's width.
                    double minLineWidth = BarMarkWidthLarge;
                    double leftEdge = BarXOffset + BarAreaWidth/2 - minLineWidth/2;
                    context.DrawRectangle(s_zeroMark, null, new Rect(leftEdge, barY, minLineWidth, PanBarAreaHeight));
                }

                // Outline
                context.DrawRectangle(null, outline, new Rect(BarXOffset, barY, BarAreaWidth, PanBarAreaHeight));
            }
        }
    }
}
