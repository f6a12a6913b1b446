/*
 * Exposes an operating level as one integer control, together with the list of levels it may take.
 */
using System.Collections.ObjectModel;
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	public sealed class OperatingLevelViewModel : ContainerViewModel, IOperatingLevel
	{
		private readonly ReadOnlyObservableCollection<int> _supportedValues;
		private RealAsIntAssignerControlViewModel _value;

		/// <summary>
		/// Initializes a new instance of the <see cref="OperatingLevelViewModel"/> class.
		/// </summary>
		public OperatingLevelViewModel()
		{
			// The levels are copied once, at construction, into a new collection and wrapped
			// read-only, so callers cannot add or remove entries and any later change to
			// OperatingLevels.Values is not seen here.
			_supportedValues = new ReadOnlyObservableCollection<int>(new ObservableCollection<int>(OperatingLevels.Values));

			AddChildren(
				Value = new RealAsIntAssignerControlViewModel());
		}

		public ReadOnlyObservableCollection<int> SupportedValues
		{
			get { return _supportedValues; }
		}

		[AssignableControl("OperatingLevelValue", "OperatingLevel")]
		public RealAsIntAssignerControlViewModel Value
		{
			get { return _value; }
			private set { _value = value; }
		}
	}
}
