/*
 * Defines a sealed line context that adds no members and only restricts the base attribute's
 * address to a FanParameterId.
 */
namespace DraneNo.IODevice.ViewModels
{
    using PRIRORA.DraneNo.JalveVik;
    using PRIRORA.UIFramework.Assigner.Annotations;

    ///<summary>
    ///  Контекст строки пункта меню.
    ///</summary>
    internal sealed class MenuItemLineContext : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor, so any handling of them happens
        /// there.
        /// </summary>
        public MenuItemLineContext(string captionID, FanParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }
}
