/*
 * A user control that shows one text taken from its DataContext and tells its ancestors when that
 * text may have changed. Each time the DataContext changes, it rebinds DisplayUnit, MaxLabelLength
 * and MainColour to the same-named properties of the new context. It then picks which context
 * property feeds Text, based on the ShortLabel and ValueOnly flags. Text has no public setter, so
 * that binding is its only source. Changes to Text, DisplayUnit, ShortLabel or ValueOnly all raise
 * the bubbling TextChanged routed event, so a parent can react without knowing which input moved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for LabelDisplay.xaml
    /// </summary>
    public partial class LabelDisplay : UserControl
    {
        /// <summary>
        /// Default for MaxLabelLength, so a label that is never bound or set reports a limit of 4.
        /// </summary>
        public const int DefaultMaxShortLabelLength = 4;

        public LabelDisplay()
        {
            InitializeComponent();
            // Bindings are made in the handler rather than here, because their relative paths only
            // resolve once a DataContext exists, and they must be redone for each new context.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        #region Dependency Properties
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            "TextAlignment", typeof(TextAlignment), typeof(LabelDisplay), 
            new PropertyMetadata(TextAlignment.Left));

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(
            "TextWrapping", typeof(TextWrapping), typeof(LabelDisplay), 
            new PropertyMetadata(TextWrapping.NoWrap));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(LabelDisplay), 
            new PropertyMetadata("", new PropertyChangedCallback(OnTextChanged)));

        /// <summary>
        /// Static callback required by PropertyMetadata; it forwards to the instance so every Text
        /// change, including values pushed by the binding, raises TextChanged.
        /// </summary>
        private static void OnTextChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((LabelDisplay)source).OnTextChanged();

        }

        /// <summary>
        /// Text shown by this label.
        /// </summary>
        public string Text
        {
            // Read-only from code: the value arrives only through the binding that
            // DataContext_Changed sets on TextProperty.
            get { return (string)GetValue(TextProperty); }
        }

        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register(
            "LineHeight", typeof(double), typeof(LabelDisplay),
            new PropertyMetadata(double.NaN));

        /// <summary>
        /// Controls vertical line spacing.
        /// </summary>
        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        /// <summary>
        /// Controls the different line stacking strategies.
        /// </summary>
        public static readonly DependencyProperty LineStackingStrategyProperty = DependencyProperty.Register(
            "LineStackingStrategy", typeof(LineStackingStrategy), typeof(LabelDisplay),
            new PropertyMetadata(LineStackingStrategy.MaxHeight));

        /// <summary>
        /// Controls the behavior of vertical stacking.
        /// </summary>
        public LineStackingStrategy LineStackingStrategy
        {
            get { return (LineStackingStrategy)GetValue(LineStackingStrategyProperty); }
            set { SetValue(LineStackingStrategyProperty, value); }
        }

        /// <summary>
        /// "Display unit" to use for this display.
        /// </summary>
        public static readonly DependencyProperty DisplayUnitProperty = DependencyProperty.Register(
            "DisplayUnit", typeof(string), typeof(LabelDisplay),
            new PropertyMetadata("", new PropertyChangedCallback(OnDisplayUnitChanged)));

        /// <summary>
        /// A unit change alters what the label shows without touching Text, so it raises
        /// TextChanged itself.
        /// </summary>
        private static void OnDisplayUnitChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((LabelDisplay)source).OnTextChanged();
        }

        /// <summary>
        /// Display unit of the bound item. A change raises the TextChanged event.
        /// </summary>
        public string DisplayUnit
        {
            get { return (string)GetValue(DisplayUnitProperty); }
            set { SetValue(DisplayUnitProperty, value); }
        }

        /// <summary>
        /// Property selecting the short label for display
        /// </summary>
        public static readonly DependencyProperty ShortLabelProperty = DependencyProperty.Register(
            "ShortLabel", typeof(bool), typeof(LabelDisplay),
            new PropertyMetadata(false, (source, e) => ((LabelDisplay)source).OnStateChanged()));

        /// <summary>
        /// Rebinding Text selects the new source property. If the bound value differs, the Text
        /// callback already raises TextChanged, so listeners can receive it once from each path.
        /// </summary>
        private void OnStateChanged()
        {
            DataContext_Changed();
            OnTextChanged();
        }

        /// <summary>
        /// Controls Whether the short label flag is set for the short-handed label used by this
        /// labeldisplay.
        /// </summary>
        public bool ShortLabel
        {
            get { return (bool)GetValue(ShortLabelProperty); }
            set { SetValue(ShortLabelProperty, value); }
        }

        /// <summary>
        /// Property initializing the value only display
        /// </summary>
        public static readonly DependencyProperty ValueOnlyProperty = DependencyProperty.Register(
            "ValueOnly", typeof(bool), typeof(LabelDisplay),
            new PropertyMetadata(false, (source, e) => ((LabelDisplay)source).OnValueOnlyStateChanged()));

        /// <summary>
        /// Same two steps as OnStateChanged; a ValueOnly change has no visible effect while
        /// ShortLabel is true, since DataContext_Changed checks ShortLabel first.
        /// </summary>
        private void OnValueOnlyStateChanged()
        {
            DataContext_Changed();
            OnTextChanged();
        }

        /// <summary>
        /// Controls the exclusion of the parameter name in this label's display
        /// </summary>
        public bool ValueOnly
        {
            get { return (bool)GetValue(ValueOnlyProperty); }
            set { SetValue(ValueOnlyProperty, value); }
        }

        /// <summary>
        /// Once a DataContext is set, the two-way binding made in OnDataContextChanged keeps this
        /// value and the context's MaxLabelLength in step.
        /// </summary>
        public static readonly DependencyProperty MaxLabelLengthProperty = DependencyProperty.Register(
                "MaxLabelLength", typeof(int), typeof(LabelDisplay), new UIPropertyMetadata(DefaultMaxShortLabelLength));

        /// <summary>
        /// Maximum space.
        /// </summary>
        public int MaxLabelLength
        {
            get { return (int)GetValue(MaxLabelLengthProperty); }
            set { SetValue(MaxLabelLengthProperty, value); }
        }

        public static readonly DependencyProperty MainColourProperty = DependencyProperty.Register(
            "MainColour", typeof(LedColourType), typeof(LabelDisplay),
            new PropertyMetadata(LedColourType.NotSet));

        /// <summary>
        /// The colour the label's function shows it in (109's function panel titles itself with it).
        /// </summary>
        public LedColourType MainColour
        {
            get { return (LedColourType)GetValue(MainColourProperty); }
            set { SetValue(MainColourProperty, value); }
        }

        #endregion

        /// <summary>
        /// Runs on every DataContext change. SetBinding replaces any earlier binding on the same
        /// property, so repeated changes do not stack bindings, and each path resolves against the
        /// new context.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            SetBinding(DisplayUnitProperty, new Binding("DisplayUnit") { Mode = BindingMode.OneWay });
            // TwoWay, so a value written to MaxLabelLength on this control is pushed back to the
            // context; DisplayUnit and MainColour only flow from the context to the control.
            SetBinding(MaxLabelLengthProperty, new Binding("MaxLabelLength") { Mode = BindingMode.TwoWay });
            SetBinding(MainColourProperty, new Binding("MainColour") { Mode = BindingMode.OneWay });
            // Text is rebound separately because its path depends on the flags, and the same
            // choice is reused when a flag changes.
            DataContext_Changed();
        }

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public static readonly RoutedEvent TextChangedEvent =
                EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LabelDisplay));

        private void OnTextChanged()
        {
            var newEventArgs = new RoutedEventArgs(TextChangedEvent);
            // Marks this label as the origin so handlers higher in the tree can tell which label
            // raised the event.
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// ShortLabel wins over ValueOnly, and with both false the full LabelDisplayText is used;
        /// for example, ShortLabel true and ValueOnly true binds "ShortName".
        /// </summary>
        private void DataContext_Changed()
        {

            String displayText;
            if (ShortLabel)
                displayText = "ShortName";
            else if (ValueOnly)
                displayText = "Value";
            else
                displayText = "LabelDisplayText";

            // OneWay: the context drives Text, and Text never writes back to it.
            SetBinding(TextProperty, new Binding(displayText) { Mode = BindingMode.OneWay });
        }

    }
}
