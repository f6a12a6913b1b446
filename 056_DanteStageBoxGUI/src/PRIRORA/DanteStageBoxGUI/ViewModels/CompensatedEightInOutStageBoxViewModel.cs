/*
 * Defines a compensated stage box variant by passing 8 to the CompensatedStageBoxVm constructor
 * and supplying a short classification text. It also nests a handler whose
 * BuildDanteDeviceViewModel returns a new instance of this class on each call.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	[ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
	[ScopeNamePrefix("NetIoStageBoxCompEightInOut.")]
	[DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
	public sealed class CompensatedEightInOutStageBoxViewModel : CompensatedStageBoxVm
	{
		public CompensatedEightInOutStageBoxViewModel() : base(8)
		{
		}

		protected override string UserFriendlyClassification => "SB 8.8 (Comp)";

		/// <summary>
		/// The handler carries the same DeviceClassification arguments as the outer class, so the
		/// two must be changed together.
		/// </summary>
		[DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
		public class ClassificationHandler : DanteDeviceClassificationsHandler
		{
			protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
			{
				return new CompensatedEightInOutStageBoxViewModel();
			}
		}
	}
}
