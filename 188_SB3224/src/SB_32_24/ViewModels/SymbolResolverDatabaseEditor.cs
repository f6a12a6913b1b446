/*
 * Attribute that pairs an output ID with a DigitalInputParameterId and passes both to the base
 * constructor, with null as the third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class SymbolResolverDatabaseEditor : AssignableControlAttribute
    {
        public SymbolResolverDatabaseEditor(string outputID, DigitalInputParameterId firstLog) : base(outputID, firstLog, null)
        { }
    }
}
