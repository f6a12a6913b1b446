using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MadiBridge.ViewModels
{
	/// <summary>
	/// Product classification handler that identifies the product for the connection manager.
	/// This product classification handler determines how the connection manager treats this
	/// collection of devices from a connection perspective and determines how each device
	/// made available will be represented through various windows components.  The Classification
	/// is mapped to the assigner regularity.  This means the PRIRORA.UIFramework.Assigner.ScopeRegularity
	/// enum value must be identical in value to an existing value in the PRIRORA.NetworkTypes.AssignerRegularity
	/// enum descriptor.  Note that this is one case
	/// when it is okay to cast between enums.  If using the DeviceIdentification attribute on other device
	/// classes, care must be taken to follow this requirement.
	/// </summary>
	[DeviceClassification( "MADI Bridge", false )]
	public sealed class MadiBridgeClassificationHandler : DanteDeviceClassificationsHandler
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public MadiBridgeClassificationHandler()
		{}

		/// <summary>
		/// Factory method for creating the device view model for this classification type.
		/// </summary>
		/// <returns>A fully constructed device view model.</returns>
		protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
		{
			// A new view model is built on every call, so each device found gets its own instance.
			return new MadiBridgeViewModel();
		}
	}
}
