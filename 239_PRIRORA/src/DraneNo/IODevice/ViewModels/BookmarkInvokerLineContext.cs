/*
 * Defines a sealed line context that adds no members and only fixes the address type that
 * AssignableControlAttribute receives to PsuParameterId.
 */
namespace DraneNo.IODevice.ViewModels
{
    using PRIRORA.DraneNo.JalveVik;
    using PRIRORA.UIFramework.Assigner.Annotations;

    ///<summary>
    ///  Контекст строки ссылки на страницу настроек.
    ///</summary>
    internal sealed class BookmarkInvokerLineContext
        : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments pass unchanged to the base constructor; the PsuParameterId parameter type
        /// is the only check added here.
        /// </summary>
        public BookmarkInvokerLineContext(string captionID, PsuParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }
}
