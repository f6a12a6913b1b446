/*
 * Subclass of AssignableControlAttribute whose constructor takes only a
 * DanteModuleWithSrcParameterId and passes it and the name unchanged to the base.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class BookmarkEventArgsMethodTree : AssignableControlAttribute
    {
        public BookmarkEventArgsMethodTree(
            string name,
            DanteModuleWithSrcParameterId parameterId
        ) : base(name, parameterId)
        { }
    }
}
