/*
 * Keeps an "Event Select" menu of TriggerEvent items, one for each user-key label held by a
 * BuilderListStubLoader. The branch is built lazily from the current labels. Whenever the labels
 * change it is discarded and queryCache is raised, so listeners read it again. PublishDockingPane
 * must be called once to start receiving labels, because JoinAspect throws on a second call.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	class BookmarkSettingsStubLoader : ClientLayoutStubLoader
	{
		readonly BuilderListStubLoader userKeyLabels;

		public BookmarkSettingsStubLoader()
			: base()
		{
			userKeyLabels = new BuilderListStubLoader();
			userKeyLabels.parentVersion += this.OnLabelsChanged;
		}

		private MenuListNode eventSelectBranch;

		public MenuListNode EventSelectBranch
		{
			// With no labels, ExtractQueue leaves the field null, so each read retries and returns
			// null until labels arrive.
			get { if (this.eventSelectBranch == null) ExtractQueue(); return this.eventSelectBranch; }
		}

		void OnLabelsChanged(object sender, EventArgs e)
		{
			this.eventSelectBranch = null;
			RaiseChanged();
		}

		public void PublishDockingPane()
		{
			userKeyLabels.JoinAspect();
		}

		public void ExtractQueue()
		{
			var userKeyToName = userKeyLabels.AllLabels;
            if (userKeyToName != null && userKeyToName.Count > 0)
            {
                if (eventSelectBranch == null)
                {
                    this.eventSelectBranch = ViewModel.ClientLayoutStubLoader.AllocateCommand("Event Select");
                }

                foreach (var it in userKeyToName)
                {
                    bool foundCommand = false;
                    // An existing item with the same user-key regular is renamed in place instead
                    // of being added a second time.
                    var menuItem = this.eventSelectBranch.FindMenuItemWithRegular(it.Key);
                    if (menuItem != null)
                    {
                        menuItem.DisplayName = it.Value;
                        foundCommand = true;
                    }
                    if (!foundCommand)
                    {
                        this.eventSelectBranch.AddChild(new FunctionMenuListNode(new MiscAssignerArgs.SoftKeyFunctionMenuItem(
                            it.Value,
                            "TriggerEvent",
                            AssignerRegularity.assignerRegularityUserKey, it.Key, 0,
                            AssignerFunctionLocation.assignerFunctionLocButtonControl, false, it.Value, "")));
                    }
                }

                // The branch is replaced by the result of FragmentNodeItems(12), so afterwards the
                // field holds that result rather than the flat list.
                eventSelectBranch = eventSelectBranch.FragmentNodeItems(12);
            }
		}

		public event EventHandler queryCache;

		private void RaiseChanged()
		{
			EventHandler handler = queryCache;
			if (handler != null) handler(this, EventArgs.Empty);
		}
	}
}
