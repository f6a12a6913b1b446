/*
 * Base bus selector button that draws an on or off bitmap chosen by the bus in/out state, plus an
 * indicator label and a compacted bus name, on its own DrawingVisual. The bitmaps are loaded from
 * BusStateBmpPrefix followed by LedOff.png or LedOn.png whenever that property changes. On a data
 * context change it detaches from the old BusSelectorViewModel, then attaches to the new one's
 * in/out, name and optional label events, and passes its Select parameter to a
 * LedSwitchAssignerControlVmConnector. The control's visibility follows the name's output
 * validity. Subclasses read BusIsIn and override OnButtonDataContextChanged, calling the base
 * first.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.Buses
{
    using static FontWeights;

    public class BusSelectorButton : BitmapButton
    {
        /// <summary>
        /// Looked up once in the static constructor, so Application.Current and these resources
        /// must exist before the first instance is created.
        /// </summary>
        private static readonly Brush s_lightTextBrush;
        private static readonly Brush s_darkTextBrush;

        public const double DefaultFontSize = 10;

        /// <summary>
        /// Private to this class; subclasses draw on visuals of their own.
        /// </summary>
        private readonly DrawingVisual _displayVisual = new DrawingVisual();

        private BitmapImage _offBitmap;
        private BitmapImage _onBitmap;

        /// <summary>
        /// Links the button to the view model's Select parameter, which is replaced or cleared on
        /// each data context change.
        /// </summary>
        private readonly LedSwitchAssignerControlVmConnector _connectorHelper;

        private BusSelectorViewModel _busVm;
        /// <summary>
        /// Set only when the bus view model also implements IHasLabelDisplay.
        /// </summary>
        private IHasLabelDisplay _busLabelVm;

        private FormattedText _indicatorText;
        private FormattedText _nameText;
        /// <summary>
        /// Last in/out state seen by OnVmValueChanged, kept only to detect changes.
        /// </summary>
        private bool _busIsIn;

        /// <summary>
        /// Tracked so SetForegroundBrush runs only when the in/out state flips the text colour.
        /// </summary>
        private Brush _currentIndicatorTextBrush;

        /// <summary>
        /// The callback fires only when the value changes, so the bitmaps stay null and Redraw
        /// draws nothing until a prefix is assigned.
        /// </summary>
        public static readonly DependencyProperty BusStateBmpPrefixProperty =
            DependencyProperty.Register("BusStateBmpPrefix", typeof(string), typeof(BusSelectorButton),
                                        new PropertyMetadata("", (d, e) => ((BusSelectorButton) d).UpdateBitmap(e)));

        /// <summary>
        /// Offsets position the bitmap and, through it, the indicator text.
        /// </summary>
        public static readonly DependencyProperty ContentLeftOffsetProperty =
            DependencyProperty.Register("ContentLeftOffset", typeof(double), typeof(BusSelectorButton), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ContentTopOffsetProperty =
            DependencyProperty.Register("ContentTopOffset", typeof(double), typeof(BusSelectorButton), new PropertyMetadata(0.0));

        public static readonly DependencyProperty IndicatorTextFontSizeProperty =
            DependencyProperty.Register("IndicatorTextFontSize", typeof(double), typeof(BusSelectorButton), new PropertyMetadata(DefaultFontSize));

        /// <summary>
        /// Plain field rather than a dependency property, read only when name text is rebuilt.
        /// </summary>
        double _nameTextFontSize;

        static BusSelectorButton()
        {
            s_lightTextBrush = Application.Current.FindResource("LightTextBrush") as Brush;
            s_darkTextBrush = Application.Current.FindResource("DarkTextBrush") as Brush;

            PriroraAssert.Assert(s_lightTextBrush != null, "Failed to find the Light text brush for BusSelectorButton");
            PriroraAssert.Assert(s_darkTextBrush != null, "Failed to find the Dark text brush for BusSelectorButton");
        }

        /// <summary>
        /// Both texts start empty, so later code can compare their Text without null checks.
        /// </summary>
        public BusSelectorButton()
        {
            AddChild(_displayVisual);

            _connectorHelper = new LedSwitchAssignerControlVmConnector(this);

            NameTextFontSize = DefaultFontSize;
            _currentIndicatorTextBrush = s_lightTextBrush;
            _indicatorText = FormattedTextUtils.MakeFormattedTextWithDefaults(this, "", _currentIndicatorTextBrush, IndicatorTextFontSize);
            _nameText = FormattedTextUtils.MakeFormattedTextWithDefaults(this, "", s_darkTextBrush, NameTextFontSize);
        }

        public string BusStateBmpPrefix
        {
            get
            {
                return (string) GetValue(BusStateBmpPrefixProperty);
            }
            set
            {
                SetValue(BusStateBmpPrefixProperty, value);
            }
        }

        private void UpdateBitmap(DependencyPropertyChangedEventArgs w)
        {
            // The prefix has changed, so the source images need rebuilding
            RebuildBitmaps();
        }

        public double ContentLeftOffset
        {
            get
            {
                return (double)GetValue(ContentLeftOffsetProperty);
            }
            set
            {
                SetValue(ContentLeftOffsetProperty, value);
            }
        }

        public double ContentTopOffset
        {
            get
            {
                return (double)GetValue(ContentTopOffsetProperty);
            }
            set
            {
                SetValue(ContentTopOffsetProperty, value);
            }
        }

        public double IndicatorTextFontSize
        {
            get
            {
                return (double)GetValue(IndicatorTextFontSizeProperty);
            }
            set
            {
                SetValue(IndicatorTextFontSizeProperty, value);
            }
        }

        public double NameTextFontSize
        {
            get { return _nameTextFontSize; }
            set { _nameTextFontSize = value; }
        }

        #region Private methods

        /// <summary>
        /// False whenever there is no bus view model.
        /// </summary>
        protected bool BusIsIn => _busVm != null && _busVm.InOut.BoolLedState;

        private void RebuildBitmaps()
        {
            string prefix = BusStateBmpPrefix;

            _offBitmap = MakeBitmapImage(prefix + "LedOff.png");
            _onBitmap = MakeBitmapImage(prefix + "LedOn.png");
        }

        /// <summary>
        /// Redraws on resize because the name text position uses ActualWidth.
        /// </summary>
        protected override void OnRenderSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            base.OnRenderSizeChanged(sender, sizeChangedEventArgs);

            Redraw();
        }

        /// <summary>
        /// When the old view model had a label, the indicator text is reset to empty so a new view
        /// model without one shows no stale label. Visibility and a redraw are refreshed in every
        /// case, so a non-bus data context leaves the button hidden.
        /// </summary>
        protected override void OnButtonDataContextChanged(object dataContext)
        {
            base.OnButtonDataContextChanged(dataContext);

            if (_busVm != null)
            {
                if (_busLabelVm != null)
                {
                    _busLabelVm.Label.ValueChanged -= OnVmValueChanged;
                    _busLabelVm = null;
                    _indicatorText = FormattedTextUtils.MakeFormattedTextWithDefaults(this, "", _currentIndicatorTextBrush, IndicatorTextFontSize);
                }

                _busVm.InOut.BoolLedStateChanged -= OnVmValueChanged;
                _busVm.Name.ValueChanged -= OnVmValueChanged;
                _busVm.Name.OutputValidityChanged -= NameOnOutputValidityChanged;

                _busVm = null;
            }

            if (dataContext is BusSelectorViewModel busVm)
            {
                _busVm = busVm;

                _connectorHelper.SetDataContext(busVm.Select);

                if (_busVm is IHasLabelDisplay cast)
                {
                    _busLabelVm = cast;
                    _busLabelVm.Label.ValueChanged += OnVmValueChanged;
                }

                _busVm.InOut.BoolLedStateChanged += OnVmValueChanged;
                _busVm.Name.ValueChanged += OnVmValueChanged;
                _busVm.Name.OutputValidityChanged += NameOnOutputValidityChanged;

                // Syncs text and in/out state with the new view model immediately.
                OnVmValueChanged(this, EventArgs.Empty);
            }
            else
            {
                _connectorHelper.SetDataContext(null);
            }

            NameOnOutputValidityChanged(this, EventArgs.Empty);
            Redraw();
        }

        /// <summary>
        /// Hidden keeps the layout space; the button shows only while a bus view model exists and
        /// its name output is valid.
        /// </summary>
        private void NameOnOutputValidityChanged(object sender, EventArgs eventArgs)
        {
            Visibility newVisibilty = Visibility.Hidden;
            if (_busVm != null)
            {
                newVisibilty = _busVm.Name.OutputValid == OutputValidity.VALID ? Visibility.Visible : Visibility.Hidden;
            }

            Visibility = newVisibilty;
        }

        /// <summary>
        /// Requires _busVm to be non-null; it runs only after _busVm is set or while its handlers
        /// are attached. It redraws only if something actually changed.
        /// </summary>
        private void OnVmValueChanged(object sender, EventArgs eventArgs)
        {
            // Textual data changed, regenerate edit text and redraw
            bool redraw = false;

            // Set up the indicator text displayed in the top left corner of the button
            if (_busLabelVm != null && !Equals(_busLabelVm.Label.LabelDisplayText, _indicatorText.Text))
            {
                _indicatorText = FormattedTextUtils.MakeFormattedTextWithDefaults(this, _busLabelVm.Label.LabelDisplayText, _currentIndicatorTextBrush, IndicatorTextFontSize);
                redraw = true;
            }

            // Set up the aux bus name for display in the centre of the button
            if (!Equals(_busVm.Name.LabelDisplayText, _nameText.Text))
            {
                // Compacts the name to 96% of Width with size 10 and normal weight, e.g. Width 80
                // gives (int)76.8 = 76.
                string nameText = StringCompactConverter.Compact(this, _busVm.Name.LabelDisplayText, (int)(Width*0.96), 10, Normal);
                _nameText = FormattedTextUtils.MakeFormattedTextWithDefaults(this, nameText, s_darkTextBrush, NameTextFontSize);
                redraw = true;
            }

            // In/Out parameter is checked for any change in state
            if (_busVm.InOut.BoolLedState != _busIsIn)
            {
                // Reads BusIsIn, which here equals the state just compared.
                _busIsIn = BusIsIn;
                redraw = true;
            }

            // Redraw any changes that were made
            if (redraw)
            {
                Redraw();
            }
        }

        /// <summary>
        /// RenderOpen discards the previous drawing; an early return still closes the context
        /// through using, leaving the visual empty.
        /// </summary>
        private void Redraw()
        {
            using (DrawingContext context = _displayVisual.RenderOpen())
            {
                if (_busVm != null)
                {
                    // Draw the bitmap background
                    BitmapImage bmp = _busVm.InOut.BoolLedState ? _onBitmap : _offBitmap;
                    double bmpX = ContentLeftOffset;
                    double bmpY = ContentTopOffset;

                    // Bitmap must be loaded before we can draw the board
                    if (bmp == null)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "No valid bitmap found during BusSelectorButton.OnRender()");
                        return;
                    }

                    Rect bounds = new Rect(bmpX, bmpY, bmp.Width, bmp.Height);
                    context.DrawImage(bmp, bounds);

                    // Draw the topmost indicator text
                    if (!string.IsNullOrWhiteSpace(_indicatorText.Text))
                    {
                        // Dark text over the on bitmap, light over the off bitmap; the cached
                        // brush is swapped only on change.
                        Brush textBrush = _busVm.InOut.BoolLedState ? s_darkTextBrush : s_lightTextBrush;
                        if (!Equals(textBrush, _currentIndicatorTextBrush))
                        {
                            _currentIndicatorTextBrush = textBrush;
                            _indicatorText.SetForegroundBrush(_currentIndicatorTextBrush);
                        }

                        // Text starts at the bitmap's horizontal centre and is vertically centred,
                        // e.g. a 40-high bitmap and 12-high text gives an offset of 14.
                        Point topLeft = new Point(bmpX + bmp.Width / 2, bmpY + (bmp.Height - _indicatorText.Height) / 2);
                        context.DrawText(_indicatorText, topLeft);
                    }

                    // Draw the middle name text
                    if (!string.IsNullOrWhiteSpace(_nameText.Text))
                    {
                        // Starts at the control's horizontal centre, one unit below the top.
                        Point topLeft = new Point((ActualWidth / 2), 1);
                        context.DrawText(_nameText, topLeft);
                    }
                }

                context.Close();
            }
        }
        #endregion
    }
}
