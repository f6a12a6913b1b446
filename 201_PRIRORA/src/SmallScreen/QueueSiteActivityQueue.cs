/*
 * A top-level container that holds Home, the path view and a DSP-deallocated control, and tracks
 * which selectable panel is current. The constructor subscribes OnPanelSelected to the
 * DidBecomeSelected event of every selectable panel in Path and Home, and of Home itself, so any
 * of them becoming selected replaces CurrentVm. Load binds the controls under a Client scope,
 * binds the panel buttons under a "PanelButtons." prefix, and finally selects Home.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Data;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace SmallScreen
{
	sealed class QueueSiteActivityQueue : ContainerViewModel
	{
		public const AssignerRegularity Regularity = AssignerRegularity.Client;

		ViewModel _currentVm;

		#region Properties

		public ViewModel CurrentVm
		{
			get { return _currentVm; }
			private set
			{
				// Casting to object forces a reference comparison, so PropertyChanged is raised
				// only when a different instance is set.
				if ((object)value != (object)_currentVm)
				{
					_currentVm = value;
					OnPropertyChanged("CurrentVm");
				}
			}
		}

		SelectablePanelViewModel[] SelectablePanelViewModels { get; set; }

		public LedSwitchAssignerControlViewModel DspDeallocated { get; private set; }
		public Home Home { get; private set; }
		public DriveLayoutActivityQueue Path { get; private set; }

		#endregion

		public QueueSiteActivityQueue()
		{
			AddChildren(
				Home = new Home(),
				Path = new DriveLayoutActivityQueue(),
				DspDeallocated = new LedSwitchAssignerControlViewModel()
				);

			SubscribeToPanelSelection();
		}

		void SubscribeToPanelSelection()
		{
			// This is a one-time snapshot taken in the constructor, so panels that join Children
			// later are never subscribed.
			SelectablePanelViewModels = new IEnumerable<SelectablePanelViewModel>[]
			                            {
				                            Path.SelectablePanelViewModels,
				                            Home.SelectablePanelViewModels,
				                            new SelectablePanelViewModel[] {Home}
			                            }.Flatten().ToArray();

			foreach (var childVm in SelectablePanelViewModels)
			{
				childVm.DidBecomeSelected += OnPanelSelected;
			}
		}

		void OnPanelSelected(object sender, EventArgs e)
		{
			// Every subscribed sender is a SelectablePanelViewModel, so this cast succeeds for the
			// events wired here.
			CurrentVm = (SelectablePanelViewModel) sender;
		}

		public override void Load()
		{
			base.Load();

			using (var scope = new AssignerScope
			                   {
				                   Regularity = Regularity,
				                   Regular = AssignerRegularityHelper.Min(Regularity)
			                   })
			{
				scope.Load(Home);

				scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
				                            {
					                            {DspDeallocated, "Path.DSPDeallocated"}
				                            });

				using (var panelsScope = scope.Extend("PanelButtons."))
				{
					foreach (var selectablePanelViewModel in Children.OfType<SelectablePanelViewModel>())
					{
						selectablePanelViewModel.LoadSelectionComponents(panelsScope);
					}

					// Path's selectable panels are bound with the same prefixed scope as this
					// container's own panels.
					Path.FindProjectAndFindStore(panelsScope);

					Home.LoadSelectionComponents(panelsScope);
				}

				// Home is set only after all controls are built, which makes it the initial
				// selection.
				CurrentVm = Home;
			}
		}
	}
}
