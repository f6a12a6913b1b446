/*
 * A container view model that creates a fixed set of child view models in its constructor and
 * binds the ones that need assigner controls in Load. Load opens a Client-regularity
 * AssignerScope, loads the shared Effects container into it, then builds five navigation and label
 * controls by name. Its selectable child panels are not bound here: a parent calls
 * FindProjectAndFindStore with its own scope, which passes that scope to each selectable child.
 * SelectablePanelViewModels is recomputed from Children on every enumeration.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Data;
using PRIRORA.SmallScreen.Shared.Data;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;

namespace SmallScreen
{
	sealed class DriveLayoutActivityQueue : ContainerViewModel
	{
		#region Properties

		public IEnumerable<SelectablePanelViewModel> SelectablePanelViewModels
		{
			// The query is lazy, so each enumeration filters the current Children and yields only
			// those that are SelectablePanelViewModel instances.
			get { return Children.OfType<SelectablePanelViewModel>(); }
		}

		public EqVm EqVm
		{
			get; private set;
		}

		public LiveDynamicsSectionViewModel Dynamics
		{
			get; private set;
		}

		public PanVm Panner
		{
			get; set;
		}

		public SsBusVm Aux
		{
			get; private set;
		}

		public SsBusVm Stem
		{
			get; private set;
		}

		public SsBusVm Master
		{
			get; private set;
		}

		public StemMasterVm StemMaster
		{
			get; private set;
		}

		public TimeVm TimeViewModel
		{
			get; private set;
		}

		public SSInputVm Input
		{
			get; private set;
		}

		public SSVcaMgVm VcaMg
		{
			get; private set;
		}

		public SSFaderVm Fader
		{
			get; private set;
		}

		public PathConfigVm ConfigViewModel
		{
			get; private set;
		}

		public SsInsertVm InsertAVm
		{
			get; private set;
		}

		public SsInsertVm InsertBVm
		{
			get; private set;
		}

		public EffectsContainer Effects
		{
			get; set;
		}

		public LedSwitchAssignerControlViewModel PrevChan
		{
			get; private set;
		}

		public LedSwitchAssignerControlViewModel NextChan
		{
			get; private set;
		}

		public LabelDisplayViewModel SelectedChannelType
		{
			get; private set;
		}

		public LabelDisplayViewModel SelectedChannelDisplay
		{
			get; private set;
		}

		public LabelDisplayViewModel ChannelName
		{
			get; private set;
		}

		#endregion

		public DriveLayoutActivityQueue()
		{
			// Effects is assigned in its own earlier call because InsertAVm and InsertBVm take it
			// as a constructor argument; if it were created after them, they would receive null.
			AddChildren(Effects = new EffectsContainer());
			AddChildren(
				EqVm = new EqVm(),
				Dynamics = new LiveDynamicsSectionViewModel(AssignerRegularity.Client, 1),
				Panner = new PanVm(),
				Aux = new SsBusVm("Aux"),
				Stem = new SsBusVm("Stem"),
				Master = new SsBusVm("Master"),
				TimeViewModel = new TimeVm(),
				Input = new SSInputVm(),
				VcaMg = new SSVcaMgVm(),
				Fader = new SSFaderVm(),
				ConfigViewModel = new PathConfigVm(AssignerRegularity.Client),
				InsertAVm = new SsInsertVm("InsertA", Effects),
				InsertBVm = new SsInsertVm("InsertB", Effects)
			);

			// These five controls are the ones Load builds by name, so the two lists must stay in
			// step.
			AddChildren(
				PrevChan = new LedSwitchAssignerControlViewModel(),
				NextChan = new LedSwitchAssignerControlViewModel(),
				SelectedChannelDisplay = new LabelDisplayViewModel(),
				SelectedChannelType = new LabelDisplayViewModel(),
				ChannelName = new LabelDisplayViewModel()
				);

			// These display settings are applied after the child view models are constructed.
			ConfigViewModel.Colour.UseSimpleDisplay = true;
			ConfigViewModel.Ralvodor.UseSimpleDisplay = true;
			ConfigViewModel.Ralvodor.RalvodorWidth = 70;
		}

		public override void Load()
		{
			base.Load();

			// Disposing the scope at the end of the using block limits it to loading Effects and
			// the five named controls.
			using (var scope = new AssignerScope
				   {
					   Regularity = AssignerRegularity.Client,
					   Regular = AssignerRegularityHelper.Min(AssignerRegularity.Client)
				   })
			{
				scope.Load(Effects);
				// Each key is a control instance and each value is the name it is built under;
				// adding the same control twice would make the dictionary initializer throw
				// ArgumentException.
				scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
				                            {
					                            {PrevChan, "PrevChan"},
					                            {NextChan, "NextChan"},
					                            {SelectedChannelDisplay, "SelectedChannelDisplay"},
					                            {SelectedChannelType, "SelectedChannelType"},
					                            {ChannelName, "ChannelName"}
				                            });
			}
		}

		/// <summary>
		/// This method creates no scope of its own, so the panels are bound under whatever prefix
		/// the caller's scope carries.
		/// </summary>
		public void FindProjectAndFindStore(AssignerScope scope)
		{
			foreach (var panel in SelectablePanelViewModels)
			{
				panel.LoadSelectionComponents(scope);
			}
		}
	}
}
