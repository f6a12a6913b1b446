/*
 * Content control holding the styles, orientation, scale labels and brushes for a templated fader
 * and its labels view. The class reads none of these properties itself; they only store values.
 * Its one piece of logic is in OnApplyTemplate, which copies the template fader's null-mark
 * position into the read-only NullMarkPosition property whenever that position changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// These attributes tell design tools which element type each style property targets.
    /// </summary>
    [StyleTypedProperty(Property = nameof(LabelsStyle), StyleTargetType = typeof(FaderLabelsView))]
    [StyleTypedProperty(Property = nameof(FaderStyle), StyleTargetType = typeof(Fader))]
    public class FaderView : ContentControl
    {
        public FaderView()
        {
        }

        /// <summary>
        /// The default style is looked up in application resources once, keyed by the Fader type,
        /// when this type is first initialised; every instance shares that result, and later
        /// resource changes do not update it.
        /// </summary>
        public static readonly DependencyProperty FaderStyleProperty =
            DependencyProperty.Register(
                nameof(FaderStyle),
                typeof(Style),
                typeof(FaderView),
                new PropertyMetadata(Application.Current.TryFindResource(typeof(Fader))));

        /// <summary>
        /// The key is internal and the property setter is private, so outside this assembly
        /// NullMarkPosition can be read and bound but not set.
        /// </summary>
        internal static readonly DependencyPropertyKey NullMarkPositionKey = DependencyProperty.RegisterReadOnly(
            nameof(NullMarkPosition),
            typeof(double),
            typeof(FaderView),
            new PropertyMetadata(default(double)));

        /// <summary>
        /// Public identifier for reading and binding the read-only null-mark position.
        /// </summary>
        public static readonly DependencyProperty NullMarkPositionProperty = NullMarkPositionKey.DependencyProperty;

        /// <summary>
        /// No default brush is given, so the value stays null until it is set.
        /// </summary>
        public static readonly DependencyProperty OverridingForegroundBrushProperty =
            DependencyProperty.Register(
                nameof(OverridingForegroundBrush),
                typeof(Brush),
                typeof(FaderView),
                new PropertyMetadata());

        /// <summary>
        /// General null-mark style, alongside the two orientation-specific styles below; all three
        /// default to null.
        /// </summary>
        public static readonly DependencyProperty NullMarkStyleProperty = DependencyProperty.Register(
            nameof(NullMarkStyle),
            typeof(Style),
            typeof(FaderView),
            new PropertyMetadata());

        public static readonly DependencyProperty VerticalNullMarkStyleProperty = DependencyProperty.Register(
            nameof(VerticalNullMarkStyle),
            typeof(Style),
            typeof(FaderView),
            new PropertyMetadata());

        public static readonly DependencyProperty HorizontalNullMarkStyleProperty = DependencyProperty.Register(
            nameof(HorizontalNullMarkStyle),
            typeof(Style),
            typeof(FaderView),
            new PropertyMetadata());

        /// <summary>
        /// Defaults to vertical, matching FaderScale's default orientation.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation),
            typeof(Orientation),
            typeof(FaderView),
            new PropertyMetadata(Orientation.Vertical));

        public static readonly DependencyProperty LabelsStyleProperty = DependencyProperty.Register(
            nameof(LabelsStyle),
            typeof(Style),
            typeof(FaderView),
            new PropertyMetadata());

        /// <summary>
        /// Defaults to an empty label string.
        /// </summary>
        public static readonly DependencyProperty ScaleLabelsProperty = DependencyProperty.Register(
            nameof(ScaleLabels),
            typeof(string),
            typeof(FaderView),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ScaleForegroundProperty = DependencyProperty.Register(
            nameof(ScaleForeground),
            typeof(Brush),
            typeof(FaderView),
            new PropertyMetadata());

        /// <summary>
        /// Defaults to a zero Thickness on every side.
        /// </summary>
        public static readonly DependencyProperty ScaleMarginProperty = DependencyProperty.Register(
            nameof(ScaleMargin),
            typeof(Thickness),
            typeof(FaderView),
            new PropertyMetadata(new Thickness()));

        public Style FaderStyle
        {
            get => (Style)GetValue(FaderStyleProperty);
            set => SetValue(FaderStyleProperty, value);
        }

        public double NullMarkPosition
        {
            get => (double)GetValue(NullMarkPositionProperty);
            // Written only by the handler that OnApplyTemplate attaches.
            private set => SetValue(NullMarkPositionKey, value);
        }

        public Brush OverridingForegroundBrush
        {
            get => (Brush)GetValue(OverridingForegroundBrushProperty);
            set => SetValue(OverridingForegroundBrushProperty, value);
        }

        public Style NullMarkStyle
        {
            get => (Style)GetValue(NullMarkStyleProperty);
            set => SetValue(NullMarkStyleProperty, value);
        }

        public Style VerticalNullMarkStyle
        {
            get => (Style)GetValue(VerticalNullMarkStyleProperty);
            set => SetValue(VerticalNullMarkStyleProperty, value);
        }

        public Style HorizontalNullMarkStyle
        {
            get => (Style)GetValue(HorizontalNullMarkStyleProperty);
            set => SetValue(HorizontalNullMarkStyleProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public Style LabelsStyle
        {
            get => (Style)GetValue(LabelsStyleProperty);
            set => SetValue(LabelsStyleProperty, value);
        }

        public string ScaleLabels
        {
            get => (string)GetValue(ScaleLabelsProperty);
            set => SetValue(ScaleLabelsProperty, value);
        }

        public Brush ScaleForeground
        {
            get => (Brush)GetValue(ScaleForegroundProperty);
            set => SetValue(ScaleForegroundProperty, value);
        }

        public Thickness ScaleMargin
        {
            get => (Thickness)GetValue(ScaleMarginProperty);
            set => SetValue(ScaleMarginProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no Fader named PART_Fader, nothing is attached and
            // NullMarkPosition stays at its default of 0.
            if (GetTemplateChild("PART_Fader") is Fader fader)
            {
                // Copies the fader's position on each change, so the value is only filled in after
                // the fader first raises NullMarkPositionChanged.
                fader.NullMarkPositionChanged +=
                    (sender, args) => { NullMarkPosition = fader.NullMarkPosition; };
            }
        }
    }
}
