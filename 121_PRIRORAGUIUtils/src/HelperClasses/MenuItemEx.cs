/*
 * Attached brush property that flows down the element tree, so a brush set on a container can be
 * read by nested elements through GetMenuItemBrush.
 */
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.GUIUtils.HelperClasses
{
    public static class MenuItemEx
    {
        /// <summary>
        /// Inherits lets any descendant without its own value take the nearest ancestor's value;
        /// with none set anywhere, the result is null.
        /// </summary>
        public static readonly DependencyProperty MenuItemBrushProperty =
            DependencyProperty.RegisterAttached(
                "MenuItemBrush",
                typeof(Brush),
                typeof(MenuItemEx),
                new FrameworkPropertyMetadata((Brush)null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetMenuItemBrush(DependencyObject element, Brush value)
        {
            element.SetValue(MenuItemBrushProperty, value);
        }

        public static Brush GetMenuItemBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(MenuItemBrushProperty);
        }
    }
}
