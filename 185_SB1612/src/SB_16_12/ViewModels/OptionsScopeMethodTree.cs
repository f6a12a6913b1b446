/*
 * Subclass of AssignableControlAttribute restricted to DanteModuleParameterId; the constructor
 * forwards name and id to the base unchanged.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class OptionsScopeMethodTree : AssignableControlAttribute
    {
        public OptionsScopeMethodTree(
            string name,
            DanteModuleParameterId parameterId
        ) : base(name, parameterId)
        { }
    }
}
