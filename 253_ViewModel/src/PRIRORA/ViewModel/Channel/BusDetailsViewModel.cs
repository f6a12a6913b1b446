using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
	/// <summary>
	/// One bus line of the details window: its select and in/out switches, its name and its label.
	/// Derived lines bind the controls under their own scope; the line is pressed only while unlocked.
	/// </summary>
	public class BusDetailsViewModel : ContainerViewModel, IUnlockable
	{
		private bool isUnlocked;

		public BusDetailsViewModel()
		{
			AddChildren
			(
				Select = new LedSwitchAssignerControlViewModel(),
				InOut = new LedSwitchAssignerControlViewModel(),
				Name = new LabelDisplayViewModel(),
				Label = new LabelDisplayViewModel()
			);
		}

		public LedSwitchAssignerControlViewModel Select { get; private set; }

		public LedSwitchAssignerControlViewModel InOut { get; private set; }

		public LabelDisplayViewModel Name { get; private set; }

		public LabelDisplayViewModel Label { get; private set; }

		public bool IsUnlocked
		{
			get { return isUnlocked; }
			private set
			{
				if (isUnlocked != value)
				{
					isUnlocked = value;
					OnPropertyChanged(nameof(IsUnlocked));
				}
			}
		}

		public void SetUnlockState(bool unlockState)
		{
			IsUnlocked = unlockState;
		}
	}
}
