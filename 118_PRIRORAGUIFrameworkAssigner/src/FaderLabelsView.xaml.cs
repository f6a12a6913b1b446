/*
 * Declares a content control that exposes a Fader and a style for a zero text element as
 * dependency properties, both null by default, and holds no logic of its own.
 */
using PRIRORA.WpfCustomControls;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The attribute tells style tooling that ZeroTextElementStyle takes a style targeting
    /// FaderLabelsView.
    /// </summary>
    [StyleTypedProperty(
        Property = "ZeroTextElementStyle",
        StyleTargetType = typeof(FaderLabelsView))]
    public class FaderLabelsView : ContentControl
    {
        #region Dependency properties

        /// <summary>
        /// The class itself never reads this value.
        /// </summary>
        public static readonly DependencyProperty FaderProperty =
            DependencyProperty.Register(nameof(Fader),
                typeof(Fader), typeof(FaderLabelsView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ZeroTextElementStyleProperty =
            DependencyProperty.Register(nameof(ZeroTextElementStyle),
                typeof(Style),
                typeof(FaderLabelsView), new PropertyMetadata(null));

        public Fader Fader
        {
            get => (Fader)GetValue(FaderProperty);
            set => SetValue(FaderProperty, value);
        }

        public Style ZeroTextElementStyle
        {
            get => (Style)GetValue(ZeroTextElementStyleProperty);
            set => SetValue(ZeroTextElementStyleProperty, value);
        }

        #endregion
    }
}
