/*
 * Adds two bindable boolean dependency properties to ButtonView: IsHighlighted starts false and
 * AllowHighlight starts true. This class never reads either value. They live in the WPF property
 * store through GetValue and SetValue, so styles, triggers and bindings can set and observe them.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner
{
    public class HighlightButtonView: ButtonView
    {
        public HighlightButtonView()
        {

        }

        /// <summary>
        /// The registered name "IsHighlighted" must match the CLR property name, or XAML setters
        /// and bindings will not resolve it.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool),
                typeof(HighlightButtonView), new UIPropertyMetadata(false));

        public bool IsHighlighted
        {
            get
            {
                return (bool)GetValue(IsHighlightedProperty);
            }
            set
            {
                SetValue(IsHighlightedProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true, so highlighting stays allowed unless a binding or setter clears it.
        /// </summary>
        public static readonly DependencyProperty AllowHighlightProperty =
            DependencyProperty.Register("AllowHighlight", typeof(bool),
                typeof(HighlightButtonView), new UIPropertyMetadata(true));

        public bool AllowHighlight
        {
            get
            {
                return (bool)GetValue(AllowHighlightProperty);
            }
            set
            {
                SetValue(AllowHighlightProperty, value);
            }
        }
    }
}
