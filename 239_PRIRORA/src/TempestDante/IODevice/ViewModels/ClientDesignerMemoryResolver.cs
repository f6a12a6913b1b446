/*
 * Sealed attribute that adds no members and only forwards a string and a FanParameterId to
 * AssignableControlAttribute.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels {
    internal sealed class ClientDesignerMemoryResolver : AssignableControlAttribute {
        public ClientDesignerMemoryResolver( string previousKeywords, FanParameterId urlInstance ) :
            base( previousKeywords, urlInstance ) { }
    }
}
