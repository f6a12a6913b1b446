/*
 * Builds a fixed list of numbered channel-switch inputs, each holding one LED switch control, and
 * registers them as children of the container. The count is given once at construction. Inputs are
 * numbered from 1 and exposed through a read-only wrapper, so outside code cannot add or remove
 * them.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
	using System.Collections.ObjectModel;
	using System.Linq;
	using TempestDante.IODevice.ViewModels;
	using UIFramework.Assigner;
	using UIFramework.Assigner.Annotations;

	public class ChannelSwitchesViewModel : ContainerViewModel, IChannelSwitchesVm
	{
		public ChannelSwitchesViewModel(int inputCount = 0)
		{
			// Indices run from 1 to inputCount, so 4 gives 1, 2, 3 and 4; zero gives an empty
			// list, and a negative count throws.
			ObservableCollection<IChannelSwitchVm> inputs = new ObservableCollection<IChannelSwitchVm>(
				Enumerable.Range(1, inputCount).Select(index => new ChannelSwitchInputViewModel { Index = index }));
			this.Inputs = new ReadOnlyObservableCollection<IChannelSwitchVm>(inputs);

			this.AddChildren(inputs.Cast<ChannelSwitchInputViewModel>());
		}

		[AssignableComponent("Inputs")]
		public ReadOnlyObservableCollection<IChannelSwitchVm> Inputs { get; private set; }
	}

	[ScopeNamePrefix("ChannelSwitchInput.")]
	public class ChannelSwitchInputViewModel : ContainerViewModel, IChannelSwitchVm
	{
		private int index;

		public ChannelSwitchInputViewModel()
		{
			this.AddChildren(
				this.Enabled = new LedSwitchAssignerControlViewModel());
		}

		[ScopeIndexSpecifierProperty]
		public int Index
		{
			get
			{
				return this.index;
			}

			set
			{
				this.index = value;
			}
		}

		[AssignableControl("Enabled", "SB_32_24.ChannelSwitch.Enabled")]
		public LedSwitchAssignerControlViewModel Enabled { get; private set; }
	}
}
