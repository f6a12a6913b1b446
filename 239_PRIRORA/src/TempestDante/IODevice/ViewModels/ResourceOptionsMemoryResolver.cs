/*
 * Sealed attribute with one constructor that forwards a string and a PsuParameterId to
 * AssignableControlAttribute.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels {
    internal sealed class ResourceOptionsMemoryResolver : AssignableControlAttribute {
        public ResourceOptionsMemoryResolver( string previousKeywords, PsuParameterId urlInstance ) :
            base( previousKeywords, urlInstance ) { }
    }
}
