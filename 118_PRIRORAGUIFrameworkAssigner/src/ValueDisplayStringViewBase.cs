/*
 * Base user control for string-editing views that exposes text box style, password mode,
 * validation rules, text margin, disabled-border and keyboard title settings as dependency
 * properties for markup and subclasses. The control reads its DataContext as a
 * ValueDisplayStringViewModel. SetText writes into the text box that a subclass assigns to
 * m_textBox, then asks that view model to submit the input. Until a subclass sets m_textBox,
 * SetText does nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Base class for any view that allows to edit a string value.
    /// </summary>
    [StyleTypedProperty(Property = nameof(TextBoxStyle), StyleTargetType = typeof(PriroraTextBox))]
    public class ValueDisplayStringViewBase : UserControl
    {
        /// <summary>
        /// Style for the inner text box; the StyleTypedProperty attribute on the class declares
        /// PriroraTextBox as its target type.
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register(
            nameof(TextBoxStyle),
            typeof(Style),
            typeof(ValueDisplayStringViewBase),
            new UIPropertyMetadata(null)
        );

        public static readonly DependencyProperty PasswordModeProperty = DependencyProperty.Register(
            nameof(PasswordMode),
            typeof(bool),
            typeof(ValueDisplayStringViewBase),
            new UIPropertyMetadata(false)
        );

        /// <summary>
        /// Registered with a literal name, so this string must stay equal to the CLR property name
        /// below for XAML to resolve it.
        /// </summary>
        public static readonly DependencyProperty UseDataContextValidationRulesProperty = DependencyProperty.Register(
            "UseDataContextValidationRules",
            typeof(bool),
            typeof(ValueDisplayStringViewBase),
            new UIPropertyMetadata(false)
        );

        /// <summary>
        /// No metadata is given, so the default value is null; the constructor supplies a list for
        /// each instance instead.
        /// </summary>
        public static readonly DependencyProperty ValidationRulesProperty = DependencyProperty.Register(
            nameof(ValidationRules),
            typeof(List<ValidationRule>),
            typeof(ValueDisplayStringViewBase)
        );

        public static readonly DependencyProperty TextMarginProperty = DependencyProperty.Register(
            nameof(TextMargin),
            typeof(Thickness),
            typeof(ValueDisplayStringViewBase),
            new UIPropertyMetadata(new Thickness(0d))
        );

        public static readonly DependencyProperty InvisibleBorderWhenDisabledProperty = DependencyProperty.Register(
            nameof(InvisibleBorderWhenDisabled),
            typeof(bool),
            typeof(ValueDisplayStringViewBase),
            new UIPropertyMetadata(false)
        );

        public static readonly DependencyProperty KeyboardTitlePartProperty = DependencyProperty.Register(
            nameof(KeyboardTitlePart),
            typeof(string),
            typeof(ValueDisplayStringViewBase),
            new UIPropertyMetadata(null)
        );

        /// <summary>
        /// Yields null when the DataContext is unset or is not a ValueDisplayStringViewModel.
        /// </summary>
        public ValueDisplayStringViewModel TextDisplayViewModel => DataContext as ValueDisplayStringViewModel;

        public Style TextBoxStyle
        {
            get => (Style) GetValue(TextBoxStyleProperty);
            set => SetValue(TextBoxStyleProperty, value);
        }

        public bool PasswordMode
        {
            get => (bool) GetValue(PasswordModeProperty);
            set => SetValue(PasswordModeProperty, value);
        }

        public bool UseDataContextValidationRules
        {
            get => (bool) GetValue(UseDataContextValidationRulesProperty);
            set => SetValue(UseDataContextValidationRulesProperty, value);
        }

        public List<ValidationRule> ValidationRules
        {
            get => (List<ValidationRule>) GetValue(ValidationRulesProperty);
            set => SetValue(ValidationRulesProperty, value);
        }

        public Thickness TextMargin
        {
            get => (Thickness) GetValue(TextMarginProperty);
            set => SetValue(TextMarginProperty, value);
        }

        public bool InvisibleBorderWhenDisabled
        {
            get => (bool) GetValue(InvisibleBorderWhenDisabledProperty);
            set => SetValue(InvisibleBorderWhenDisabledProperty, value);
        }

        public string KeyboardTitlePart
        {
            get => (string) GetValue(KeyboardTitlePartProperty);
            set => SetValue(KeyboardTitlePartProperty, value);
        }

        /// <summary>
        /// Derived views assign their text box here; SetText is a no-op while this is null.
        /// </summary>
        protected PriroraTextBox m_textBox;

        /// <summary>
        /// Set textbox to write to at opening keyboard
        /// </summary>
        public void SetText(string text)
        {
            // Text is written only when the box exists and is hit-test visible, so a box with
            // IsHitTestVisible set to false ignores text sent to it.
            if (m_textBox != null && m_textBox.IsHitTestVisible)
            {
                m_textBox.Text = text;
                // Submitting right after the write lets the view model pick up the text that was
                // just set.
                TextDisplayViewModel.SubmitInput();
            }
        }

        public ValueDisplayStringViewBase()
        {
            // Assigning a new list here gives every instance its own collection; a list object
            // used as a metadata default would be shared by all instances.
            ValidationRules = new List<ValidationRule>();
        }
    }
}
