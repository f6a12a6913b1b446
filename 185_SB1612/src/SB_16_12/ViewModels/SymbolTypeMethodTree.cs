/*
 * Subclass of AssignableControlAttribute restricted to DigitalInputParameterId; the constructor
 * forwards name and id to the base unchanged.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class SymbolTypeMethodTree : AssignableControlAttribute
    {
        public SymbolTypeMethodTree(
            string name,
            DigitalInputParameterId parameterId
        ) : base(name, parameterId)
        { }
    }
}
