using System;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Annotation that names the header content of a menu item.
    /// </summary>
    public sealed class MenuItemHeaderAttribute : Attribute
    {
        /// <summary>
        /// The header content of the annotated menu item.
        /// </summary>
        public string HeaderContent { get; }

        /// <summary>
        /// Default, and only constructor.
        /// </summary>
        /// <param name="headerContent">The header content of the menu item</param>
        public MenuItemHeaderAttribute(string headerContent) => HeaderContent = headerContent;
    }
}
