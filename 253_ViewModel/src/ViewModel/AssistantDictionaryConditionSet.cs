/*
 * Provides a lazily built "Event Select" menu whose items come from the int-keyed event labels
 * held by a MenuSettingsConditionSet. CloseSymbol must be called once to hook up the label source.
 * After that, each label update drops the cached menu under the lock and raises currentPropStore,
 * and the next EventSelectBranch read rebuilds the menu through PublishDirectory.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

using PRIRORA.UIFramework;

using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	internal class AssistantDictionaryConditionSet : FunctionCollectionConditionSet
	{
		private readonly MenuSettingsConditionSet menuControl;
		private MenuListNode eventSelectMenu;
		private readonly object syncObjectLock = new Object();

		public AssistantDictionaryConditionSet()
		{
			menuControl = new MenuSettingsConditionSet();
			menuControl.nextHandler += OnLabelsChanged;
		}

		/// <summary>
		/// Returns null while no labels are known, because PublishDirectory then creates nothing.
		/// The lock keeps a build on one thread from overlapping the clear in OnLabelsChanged.
		/// </summary>
		public MenuListNode EventSelectBranch
		{
			get
			{
				lock (syncObjectLock)
				{
					if (eventSelectMenu == null)
					{
						PublishDirectory();
					}
					return eventSelectMenu;
				}
			}
		}

		private void OnLabelsChanged(object sender, EventArgs e)
		{
			// The assignment is made under the lock, so a later read rebuilds the menu from the
			// new labels.
			lock (syncObjectLock)
			{
				eventSelectMenu = null;
			}
			RaiseEventSelectChanged();
		}

		/// <summary>
		/// Delegates to AttachDialog, which throws InvalidOperationException on a second call.
		/// </summary>
		public void CloseSymbol()
		{
			menuControl.AttachDialog();
		}

		public void PublishDirectory()
		{
			Dictionary<int, string> labels = menuControl.AllLabels;
			if (labels != null && labels.Count > 0)
			{
				if (eventSelectMenu == null)
				{
					eventSelectMenu = AttachStub("Event Select");
				}
				foreach (KeyValuePair<int, string> label in labels)
				{
					bool found = false;

					// An item already holding this key is renamed rather than added again, so a
					// repeated build keeps one item per label.
					SoftKeyFunctionMenuItem existingItem = eventSelectMenu.FindMenuItemWithRegular(label.Key);
					if (existingItem != null)
					{
						existingItem.DisplayName = label.Value;
						found = true;
					}
					if (!found)
					{
						eventSelectMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label.Value, "TriggerEvent", AssignerRegularity.Event, label.Key, 0, AssignerFunctionLocation.EventorAssignerDialog, false, label.Value)));
					}
				}
				eventSelectMenu = eventSelectMenu.FragmentNodeItems(new List<int>(), 12);
			}
		}

		public event EventHandler currentPropStore;

		private void RaiseEventSelectChanged()
		{
			EventHandler handler = currentPropStore;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
