/*
 * Subclass of AssignableControlAttribute restricted to DigitalOutputParameterId; the constructor
 * forwards name and id to the base unchanged.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class StoreManagerMethodTree : AssignableControlAttribute
    {
        public StoreManagerMethodTree(
            string name,
            DigitalOutputParameterId parameterId
        ) : base(name, parameterId)
        { }
    }
}
