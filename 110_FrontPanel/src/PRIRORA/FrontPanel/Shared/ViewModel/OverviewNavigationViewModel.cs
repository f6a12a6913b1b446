/*
 * Keeps a list of paging buttons for each overview view mode and shows the active mode's list one
 * fixed-size set at a time. Each list is built from an integer paging control and the min and max
 * controls that bound it. BuildPagingSet stores or replaces a mode's buttons and then re-applies
 * the current mode through ChangeActiveViewSet. That call resets to the first set, recomputes the
 * set count and refreshes the page value and the visible buttons. SelectNextNavigationPageCmd
 * steps through the sets of the active mode. The refresh methods all read the shared
 * selectedViewMode, the 1-based selectedPageSetIndex and the pagingSets dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using PRIRORA.GUIUtils;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.ViewModel
{
	public class OverviewNavigationViewModel : PRIRORA.UIFramework.ViewModel
	{
		/// <summary>
		/// Size of one set; each mode's button list is padded up to a multiple of this.
		/// </summary>
		private readonly int maxButtonsPerSet;
		private int selectedPageSetNumPages;
		private int numPageSets;
		private int pageNavigationValue;
		private RangeEnabledObservableCollection<OverviewPageViewModel> pageSetButtonsList;
		private Dictionary<OverviewGuiUtils.OverviewScreenViewOptions, Tuple<IntAssignerControlViewModel, List<OverviewPageViewModel>>> pagingSets;
		private OverviewGuiUtils.OverviewScreenViewOptions selectedViewMode;
		private int selectedPageSetIndex;
		private ICommand addCommand;

		public OverviewNavigationViewModel(int numPagesPerSet)
		{
			maxButtonsPerSet = numPagesPerSet;
			// 1-based, because UpdateCurrentPageSetButtonsList skips (index - 1) *
			// maxButtonsPerSet buttons.
			selectedPageSetIndex = 1;
			pagingSets = new Dictionary<OverviewGuiUtils.OverviewScreenViewOptions, Tuple<IntAssignerControlViewModel, List<OverviewPageViewModel>>>();
			SelectNextNavigationPageCmd = new AttachedCommandBehavior.SimpleCommand
			{
				ExecuteDelegate = OnAddCommand
			};
			pageSetButtonsList = new RangeEnabledObservableCollection<OverviewPageViewModel>();
		}

		public int SelectedSetNumPages
		{
			get { return selectedPageSetNumPages; }
		}

		public int NumPageSets
		{
			get { return numPageSets; }
		}

		public int PagingFunctionIntValue
		{
			get { return pageNavigationValue; }
		}

		public RangeEnabledObservableCollection<OverviewPageViewModel> CurrentPageSetButtonsList
		{
			get { return pageSetButtonsList; }
			private set { pageSetButtonsList = value; }
		}

		public int SelectedSetIndex
		{
			get { return selectedPageSetIndex; }
		}

		public ICommand SelectNextNavigationPageCmd
		{
			get { return addCommand; }
			protected set { addCommand = value; }
		}

		private void OnAddCommand(object sender)
		{
			// Wraps from the last set back to 1 and keeps the index 1-based. With 3 sets: 1→2,
			// 2→3, 3→1. With no sets there is nothing to page through, so nothing changes.
			if (numPageSets == 0)
			{
				return;
			}
			selectedPageSetIndex = (selectedPageSetIndex + 1) % numPageSets == 0
				? numPageSets
				: (selectedPageSetIndex + 1) % numPageSets;
			OnPropertyChanged("SelectedSetIndex");
			UpdateCurrentPageSetButtonsList();
		}

		public void BuildPagingSet(OverviewGuiUtils.OverviewScreenViewOptions viewOption,
			IntAssignerControlViewModel pagingFunction,
			IntAssignerControlViewModel pagingMinFunction, IntAssignerControlViewModel pagingMaxFunction,
			OverviewGuiUtils.OverviewScreenPageFormat format, int? itemsPerPage = null)
		{
			// The paging control is captured by every button command and kept as Item1, where
			// UpdateActivePageValue reads its current value.
			IntAssignerControlViewModel pageViewModel = pagingFunction;
			TupleList<int, string> buttonsInfo =
				OverviewGuiUtils.CreatePagingButtons(pagingMinFunction.IntValue, pagingMaxFunction.IntValue,
					format, itemsPerPage);

			// Example: 10 buttons with 4 per set gives Ceiling(2.5) = 3 sets, so the loop builds
			// 12 slots and the last 2 are filler.
			var numSets = (int) Math.Ceiling((double) buttonsInfo.Count / maxButtonsPerSet);
			var newPageButtons = new List<OverviewPageViewModel>();
			for (int i = 0; i < maxButtonsPerSet * numSets; i++)
			{
				OverviewPageViewModel newButton;
				if (i < buttonsInfo.Count)
				{
					// Copied into a loop-local variable so each command captures its own value;
					// capturing the shared loop variable i would give every button the final
					// index.
					int buttonAssignerValue = buttonsInfo[i].Item1;

					// Marked selected when its value equals the paging control's value at build
					// time; executing it asks the paging control to switch to this value.
					newButton =
						new OverviewPageViewModel(buttonsInfo[i].Item2, buttonAssignerValue, true, true,
							buttonAssignerValue == pageViewModel.IntValue,
							new AttachedCommandBehavior.SimpleCommand
							{
								ExecuteDelegate = parameter => pageViewModel.RequestSetValue(buttonAssignerValue)
							});
				}
				else
				{
					// Filler slot with no text and no command, so every set holds exactly
					// maxButtonsPerSet entries.
					newButton = new OverviewPageViewModel(string.Empty, 0, false, false, false, null);
				}
				newPageButtons.Add(newButton);
			}

			if (!pagingSets.ContainsKey(viewOption))
			{
				pagingSets.Add(viewOption, null);
			}
			// Rebuilding a mode replaces its previous buttons and paging control.
			pagingSets[viewOption] = new Tuple<IntAssignerControlViewModel, List<OverviewPageViewModel>>(pageViewModel, newPageButtons);
			// Re-applies the currently selected mode, not viewOption, so building any mode resets
			// the visible set back to 1.
			ChangeActiveViewSet(selectedViewMode);
		}

		public void ChangeActiveViewSet(OverviewGuiUtils.OverviewScreenViewOptions viewOption)
		{
			selectedViewMode = viewOption;
			selectedPageSetIndex = 1;

			Tuple<IntAssignerControlViewModel, List<OverviewPageViewModel>> presetingpageFunction;
			// With no buttons for this mode the visible list is emptied and the set count is 0,
			// which makes OnAddCommand do nothing.
			if (!pagingSets.TryGetValue(selectedViewMode, out presetingpageFunction))
			{
				CurrentPageSetButtonsList.Clear();
				OnPropertyChanged("CurrentPageSetButtonsList");
				numPageSets = 0;
				OnPropertyChanged("NumPageSets");
				return;
			}

			OnPropertyChanged("SelectedSetIndex");

			// The padded count is a multiple of maxButtonsPerSet, so this matches BuildPagingSet's
			// count: 12 / 4 = 3.
			numPageSets = (int) Math.Ceiling((double) presetingpageFunction.Item2.Count / maxButtonsPerSet);

			OnPropertyChanged("NumPageSets");

			UpdateActivePageValue();
			UpdateCurrentPageSetButtonsList();
		}

		public void UpdateActivePageValue()
		{
			Tuple<IntAssignerControlViewModel, List<OverviewPageViewModel>> presetingpageFunction;
			if (!pagingSets.TryGetValue(selectedViewMode, out presetingpageFunction))
			{
				// Falls back to page 1 when the active mode has no paging set.
				pageNavigationValue = 1;
			}
			else
			{
				pageNavigationValue = presetingpageFunction.Item1.IntValue;
			}

			OnPropertyChanged("PagingFunctionIntValue");
		}

		private void UpdateCurrentPageSetButtonsList()
		{
			Tuple<IntAssignerControlViewModel, List<OverviewPageViewModel>> presetingpageFunction;
			if (!pagingSets.TryGetValue(selectedViewMode, out presetingpageFunction))
			{
				return;
			}

			// Example: set index 2 with 4 per set skips 4 and takes buttons 5 to 8.
			CurrentPageSetButtonsList.ClearAndAddRange(
				presetingpageFunction.Item2.Skip((selectedPageSetIndex - 1)*maxButtonsPerSet)
					.Take(maxButtonsPerSet));

			// Counts only buttons reporting IsSelectable, not the slots in the set.
			selectedPageSetNumPages = CurrentPageSetButtonsList.Count(p => p.IsSelectable);

			OnPropertyChanged("SelectedSetNumPages");
		}
	}
}
