using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel
{
    /// <summary>
    ///     Provides the required dependency property to expose the title of
    ///     a UIE for the RtDataTrace so we can attach data traces with labels
    /// </summary>
    class WindowTitleProvider
    {
        /// <summary>
        /// Registered with UserControl as owner, so the accessors below take only UserControl
        /// elements; the value is null until SetTitle is called.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.RegisterAttached("Title", typeof(string), typeof(UserControl));
        public static void SetTitle(UserControl element, string value)
        {
            element.SetValue(TitleProperty, value);
        }

        public static string GetTitle(UserControl element)
        {
            return (string) element.GetValue(TitleProperty);
        }
    }
}
