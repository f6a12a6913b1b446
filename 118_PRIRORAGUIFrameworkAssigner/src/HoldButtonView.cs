/*
 * A content control that holds a Style meant for a HoldButton and three boolean flags, all as
 * dependency properties. A template or binding can then read these values and pass them on to a
 * HoldButton. The class has no logic of its own. Each CLR property below only wraps GetValue or
 * SetValue on its registered field.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Tells designers and style tooling that HoldButtonStyle holds a Style whose target type is
    /// HoldButton.
    /// </summary>
    [StyleTypedProperty(Property = "HoldButtonStyle",
        StyleTargetType = typeof(WpfCustomControls.HoldButton))]
    public class HoldButtonView: ContentControl
    {
        public HoldButtonView()
        {

        }

        /// <summary>
        /// Defaults to null, so no style is applied until one is assigned.
        /// </summary>
        public static readonly DependencyProperty HoldButtonStyleProperty =
            DependencyProperty.Register("HoldButtonStyle", typeof(Style),
                typeof(HoldButtonView), new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to false, like AcceptShortPress below. Both short-press behaviours stay off
        /// unless they are set explicitly.
        /// </summary>
        public static readonly DependencyProperty UsesShortPressForOffProperty =
            DependencyProperty.Register("UsesShortPressForOff", typeof(bool),
                typeof(HoldButtonView), new PropertyMetadata(false));

        public static readonly DependencyProperty AcceptShortPressProperty =
            DependencyProperty.Register("AcceptShortPress", typeof(bool),
                typeof(HoldButtonView), new PropertyMetadata(false));

        /// <summary>
        /// The only flag that defaults to true, so enabling is permitted until it is cleared.
        /// </summary>
        public static readonly DependencyProperty AllowEnablingProperty =
            DependencyProperty.Register("AllowEnabling", typeof(bool),
                typeof(HoldButtonView), new PropertyMetadata(true));

        #region Setters/Getters

        /// <summary>
        /// The cast is safe because the property is registered with type Style, so WPF rejects
        /// values of any other type.
        /// </summary>
        public Style HoldButtonStyle
        {
            get
            {
                return (Style)GetValue(HoldButtonStyleProperty);
            }
            set
            {
                SetValue(HoldButtonStyleProperty, value);
            }
        }

        public bool UsesShortPressForOff
        {
            get
            {
                return (bool)GetValue(UsesShortPressForOffProperty);
            }
            set
            {
                SetValue(UsesShortPressForOffProperty, value);
            }
        }

        public bool AcceptShortPress
        {
            get
            {
                return (bool)GetValue(AcceptShortPressProperty);
            }
            set
            {
                SetValue(AcceptShortPressProperty, value);
            }
        }

        public bool AllowEnabling
        {
            get
            {
                return (bool)GetValue(AllowEnablingProperty);
            }
            set
            {
                SetValue(AllowEnablingProperty, value);
            }
        }
        #endregion
    }
}
