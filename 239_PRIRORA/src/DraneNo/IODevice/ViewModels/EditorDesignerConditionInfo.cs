/*
 * Specializes AssignableControlAttribute for PsuParameterId values, adding no members and leaving
 * all behavior to the base class.
 */
namespace DraneNo.IODevice.ViewModels
{
    using PRIRORA.DraneNo.JalveVik;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal sealed class EditorDesignerConditionInfo : AssignableControlAttribute
    {
        #region Constructors

        #region Constructors (AssignableControlAttribute)

        /// <summary>
        /// Typing the id parameter as PsuParameterId limits this type to that id kind; both
        /// arguments pass unchanged to the base constructor.
        /// </summary>
        public EditorDesignerConditionInfo(string activeManager, PsuParameterId wrapperSet)
            : base(activeManager, wrapperSet)
        { }

        #endregion

        #endregion
    }
}
