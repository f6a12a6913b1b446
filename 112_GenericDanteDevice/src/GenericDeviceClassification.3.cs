/*
 * Exports through MEF a device classification extension whose name, the constant
 * ClassificationName, is passed to the base constructor.
 */
namespace GenericDanteDevice
{
	using System.ComponentModel.Composition;
	using PRIRORA.TempestDante.IODevice;

	[Export(typeof(IDanteDeviceClassificationExtension))]
	sealed class GenericDeviceClassification : DanteDeviceClassification
	{
		public const string ClassificationName = "Generic";

		public GenericDeviceClassification()
		: base(ClassificationName)
		{ ; }
	}
}
