/*
 * Exports one shared MEF part whose classification name is the fixed text "Generic", passed to the
 * DanteDeviceClassification base.
 */
namespace GenericDanteDevice
{
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante.IODevice;

    [Export]
    [Export(typeof(DanteDeviceClassification))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GenericDeviceClassification : DanteDeviceClassification
    {
        /// <summary>
        /// Same text as the literal in GenericDeviceDriver's classification attribute.
        /// </summary>
        public const string Classification = "Generic";

        [ImportingConstructor]
        public GenericDeviceClassification()
            : base(Classification)
        {
        }
    }
}
