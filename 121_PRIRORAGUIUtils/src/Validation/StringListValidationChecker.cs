/*
 * Holds a List<string> in a dependency property, so a list can be bound in XAML and handed to a
 * validation rule, which cannot hold bindings itself. UniqueNameValidationRule reads it through
 * CurrentValues. The property is registered without metadata, so it starts as null.
 */
using System.Windows;
using System.Collections.Generic;

namespace PRIRORA.GUIUtils.Validation
{
    public class StringListValidationChecker : DependencyObject
    {
        public static readonly DependencyProperty CurrentListProperty =
                DependencyProperty.Register("CurrentList", typeof(List<string>), typeof(StringListValidationChecker));

        public StringListValidationChecker()
        {

        }

        public List<string> CurrentList
        {
            get
            {
                return (List<string>)GetValue(CurrentListProperty);
            }
            set
            {
                SetValue(CurrentListProperty, value);
            }
        }
    }
}
