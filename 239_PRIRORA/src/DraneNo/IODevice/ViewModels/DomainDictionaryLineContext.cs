/*
 * Defines a sealed line context that adds no members and only fixes the address type passed to
 * AssignableControlAttribute to TemperatureSensorParameterId.
 */
namespace DraneNo.IODevice.ViewModels
{
    using PRIRORA.DraneNo.JalveVik;
    using PRIRORA.UIFramework.Assigner.Annotations;

    ///<summary>
    ///  Контекст строки пункта меню доменного справочника.
    ///</summary>
    internal sealed class DomainDictionaryLineContext : AssignableControlAttribute
    {
        /// <summary>
        /// The caption ID and address pass unchanged to the base constructor; no validation happens
        /// in this class.
        /// </summary>
        public DomainDictionaryLineContext(string captionID, TemperatureSensorParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }
}
