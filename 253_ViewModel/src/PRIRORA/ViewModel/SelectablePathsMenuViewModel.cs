/*
 * Builds a two-entry path menu for binding: a shared "none" node followed by the menu produced by
 * a VMResourceControlOptions made from the given regularities. The list is built once in the
 * constructor and rebuilt through UpdateUI whenever that options object raises PathsChanged, and
 * each rebuild raises PathDisplayListChanged. The instance is kept for a static accessor that
 * asserts it exists.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using ViewModel;

namespace PRIRORA.ViewModel
{
	public class SelectablePathsMenuViewModel : ContainerViewModel
	{
		private static SelectablePathsMenuViewModel theSelectablePathsMenuViewModel;

		private readonly VMResourceControlOptions vmPathSelectionViewModel;

		private List<MenuListNode> pathDisplayList;

		public event EventHandler PathDisplayListChanged;

		public SelectablePathsMenuViewModel(AssignerRegularity[] menuPathRegularities) : base()
		{
			// In design mode nothing is built or stored, so the static accessor's assertion fails.
			if (ProcessUtil.IsInDesignMode)
			{
				return;
			}

			PriroraAssert.Assert(theSelectablePathsMenuViewModel == null, "Only one SelectablePathsMenuViewModel instance may be created");

			vmPathSelectionViewModel = new VMResourceControlOptions(menuPathRegularities);
			// The initial list is built before subscribing, and the instance is stored only after
			// setup.
			SetDisplayList();
			vmPathSelectionViewModel.PathsChanged += PathSelectionViewModel_PathsChanged;
			theSelectablePathsMenuViewModel = this;
		}

		public static SelectablePathsMenuViewModel TheSelectablePathsMenuViewModel
		{
			get
			{
				PriroraAssert.Assert(theSelectablePathsMenuViewModel != null, "SelectablePathsMenuViewModel instance hasn't been created");
				return theSelectablePathsMenuViewModel;
			}
		}

		public List<MenuListNode> PathDisplayList 
		{
			get { return pathDisplayList; }
			private set { pathDisplayList = value;  }
		}

		private void PathSelectionViewModel_PathsChanged(object sender, EventArgs e)
		{
			UpdateUI(SetDisplayList, false);
		}

		public override void Load()
		{
			base.Load();
			vmPathSelectionViewModel.RebuildBookmark();
		}

		private void SetDisplayList()
		{
			PathDisplayList = GetPortList();

			OnPathDisplayListChanged();
		}

		private List<MenuListNode> GetPortList()
		{
			// The menu is refreshed before it is read so the list reflects current paths.
			vmPathSelectionViewModel.RefreshMenu();
			return new List<MenuListNode>() { VMResourceControlOptions.noneString, vmPathSelectionViewModel.GetMenu() };
		}

		private void OnPathDisplayListChanged()
		{
			// The local copy keeps a handler removed after the null check from being invoked as
			// null.
			var handler = PathDisplayListChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
