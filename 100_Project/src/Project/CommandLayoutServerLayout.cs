/*
 * Builds and runs a fixed sequence of child work items that clear the items returned by TogglePath
 * for the proxy's tag. PrintProject assembles the sequence in this order: a start callback, a
 * switch of the tag to Listen mode, one clear request per item in reversed order, a finish
 * callback, optional SelectDrive entries, and a switch back to Normal mode. FindVector then builds
 * each child in that order and records its user description as feedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    class CommandLayoutServerLayout : ConfigProviderServerLayout
    {
        /// <summary>
        /// Compared with syncObjectCache to pick the Add or Report callback variants and to decide
        /// whether SelectDrive entries are appended.
        /// </summary>
        readonly TeltanexScopeServerLayout nextPropTree;

        public CommandLayoutServerLayout(ProjectTreeServerLayout parent, string description, WindowDictionaryServerLayout proxy, TeltanexScopeServerLayout nextPropTree) : base(parent, description, proxy)
        {
            this.nextPropTree = nextPropTree;
        }

        protected override void FindVector()
        {
            IEnumerable<ProjectTreeServerLayout> startDrive = PrintProject();
            foreach (ProjectTreeServerLayout item in startDrive)
            {
                item.BuildDirectory();
                FeedbackData.Add(new WorkElementStringData { StringData = item.CloneConnection.UserDescription });
            }
        }

        IEnumerable<ProjectTreeServerLayout> PrintProject()
        {
            var list = new List<ProjectTreeServerLayout>();
            CallbackOpType opType = nextPropTree == TeltanexScopeServerLayout.syncObjectCache ? CallbackOpType.ListenAddClearStart : CallbackOpType.ListenReportClearStart;

            list.Add(new MenuItemManagerServerLayout(this, opType, Proxy.Details, null));
            list.Add(new BitmapTokenServerLayout(this, "Clear work start for " + Proxy.Details.TagName, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Listen)));

            List<ProjectItemStatusData> items = TogglePath();
            // Reverse works in place, so both the clear requests and the SelectDrive entries use
            // the reversed order.
            items.Reverse();

            list.AddRange(ResolveOptions(items));

            opType = nextPropTree == TeltanexScopeServerLayout.syncObjectCache ? CallbackOpType.ListenAddClearFinish : CallbackOpType.ListenReportClearFinish;
            list.Add(new MenuItemManagerServerLayout(this, opType, Proxy.Details, null));

            if (nextPropTree == TeltanexScopeServerLayout.syncObjectCache)
            {
                list.AddRange(SelectDrive(items));
            }

            // Added last so the tag returns to Normal mode only after every clear and callback
            // entry.
            list.Add(new BitmapTokenServerLayout(this, "Clear work finish for " + Proxy.Details.TagName, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Normal)));
            return list;
        }

        IEnumerable<BitmapTokenServerLayout> ResolveOptions(IEnumerable<ProjectItemStatusData> nextPropStore)
        {
            return nextPropStore.Select(DeleteView).ToList();
        }

        BitmapTokenServerLayout DeleteView(ProjectItemStatusData dialogManager)
        {
            return new BitmapTokenServerLayout(this, "Clear item " + dialogManager.ItemName, Proxy, new ClearWorkRequest(dialogManager.ItemName, Proxy.Details.TagName));
        }
    }
}
