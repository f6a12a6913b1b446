/*
 * Sealed attribute whose single constructor hands a string and a TemperatureSensorParameterId,
 * unchanged, to AssignableControlAttribute.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels {
    internal sealed class DirectorySiteMemoryResolver : AssignableControlAttribute {
        /// <summary>
        /// Because the second parameter is typed, only temperature-sensor ids compile here.
        /// </summary>
        public DirectorySiteMemoryResolver( string previousKeywords,
                                            TemperatureSensorParameterId urlInstance ) :
            base( previousKeywords, urlInstance ) { }
    }
}
