using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Presets
{
	/// <summary>
	/// The details window's path presets: the section of the path a preset covers (the selected panel's section and its
	/// display name) and the path it is taken from (the selected path's regularity and regular). Written from its callers,
	/// 027's details window (which follows the selected path) and its panels (which give their section when selected).
	/// </summary>
	public class PathPresetsViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		private PresetUISection availableSection = PresetUISection.None;
		private string availableSectionName = string.Empty;
		private AssignerRegularity currentRegularity = AssignerRegularity.NotSet;
		private int currentRegular;

		public PresetUISection AvailableSection
		{
			get { return availableSection; }
		}

		public string AvailableSectionName
		{
			get { return availableSectionName; }
		}

		public AssignerRegularity CurrentRegularity
		{
			get { return currentRegularity; }
		}

		public int CurrentRegular
		{
			get { return currentRegular; }
		}

		/// <summary>
		/// The section a preset now covers, with the name shown for it.
		/// </summary>
		public void SetAvailableSection(PresetUISection section, string sectionName)
		{
			availableSection = section;
			availableSectionName = sectionName ?? string.Empty;
			OnPropertyChanged("AvailableSection");
			OnPropertyChanged("AvailableSectionName");
		}

		/// <summary>
		/// The path a preset is stored from and recalled to.
		/// </summary>
		public void SetCurrentRegularityAndRegular(RegularityRegularValueEventArgs path)
		{
			currentRegularity = path.Regularity;
			currentRegular = path.Regular;
			OnPropertyChanged("CurrentRegularity");
			OnPropertyChanged("CurrentRegular");
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			LoadAllScopedChildren(assignerScope);
		}
	}
}
