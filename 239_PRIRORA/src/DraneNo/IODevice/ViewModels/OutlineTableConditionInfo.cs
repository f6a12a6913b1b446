/*
 * Specializes AssignableControlAttribute for FanParameterId values, adding no members and leaving
 * all behavior to the base class.
 */
namespace DraneNo.IODevice.ViewModels
{
    using PRIRORA.DraneNo.JalveVik;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal sealed class OutlineTableConditionInfo : AssignableControlAttribute
    {
        #region Constructors

        #region Constructors (AssignableControlAttribute)

        /// <summary>
        /// Typing the id parameter as FanParameterId limits this type to that id kind; both
        /// arguments pass unchanged to the base constructor.
        /// </summary>
        public OutlineTableConditionInfo(string activeManager, FanParameterId wrapperSet)
            : base(activeManager, wrapperSet)
        { }

        #endregion

        #endregion
    }
}
