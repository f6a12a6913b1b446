/*
 * Exposes the device operating level as an integer control, together with the list of allowed
 * levels. That list is copied once from OperatingLevels.Values when the view model is constructed.
 */
using System.Collections.ObjectModel;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
	public sealed class CompensatedOperatingLevelViewModel : ContainerViewModel, IOperatingLevel
	{
		private readonly ReadOnlyObservableCollection<int> supportedValues;

		public CompensatedOperatingLevelViewModel()
		{
			// ObservableCollection copies the values, and only the read-only wrapper keeps the
			// copy. Later changes to OperatingLevels.Values therefore do not show up, and nothing
			// here can modify the list.
			this.supportedValues = new ReadOnlyObservableCollection<int>(new ObservableCollection<int>(OperatingLevels.Values));
			AddChildren(Value = new RealAsIntAssignerControlViewModel());
		}

		public ReadOnlyObservableCollection<int> SupportedValues => this.supportedValues;

		[AssignableControl("OperatingLevel", "SB_16_12.DeviceB.OperatingLevel")]
		public RealAsIntAssignerControlViewModel Value { get; private set; }
	}
}
