/*
 * Builds the production automation destination menu. A path-select builder, fed by this instance's
 * own PathLabelsMonitor, produces the "Path Select" branch, and that branch is combined with
 * ClientLayoutStubLoader.urlList into a two-entry display list. The list is rebuilt in the
 * constructor and again on every queryCache event from the builder. Each rebuild replaces a static
 * property and then raises ProductionAutomationDestDisplayListChanged. Load must run before the
 * builder creates its assigner controls and branches, so until then the path-select entry has no
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UICommon = UIConfig.ImageEditorStubLoader;
using PRIRORA.Severity;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes;
using UIUtils = PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.AssignerLib;

namespace PRIRORA.ViewModel.ProductionAutomation
{
    public static class Extension
    {
        /// <summary>
        /// Walks the subtree depth-first, calling itself on each child; Cast throws
        /// InvalidCastException if any child is not a ProductionAutomationDestMenuListNode.
        /// </summary>
        public static void UpdatePathSelectDisplayName(this ProductionAutomationDestMenuListNode branch, int regular, string displayName)
        {
            var item = branch.Item;
            foreach (ProductionAutomationDestMenuListNode child in branch.ReadOnlyChildren.Cast<ProductionAutomationDestMenuListNode>())
                child.UpdatePathSelectDisplayName(regular, displayName);
        }
    }

    public class ProductionAutomationDestMenuListNode : MenuListNode
    {
        private readonly MiscAssignerArgs.ProductionAutomationDestMenuItem item;
        public ProductionAutomationDestMenuListNode(MiscAssignerArgs.ProductionAutomationDestMenuItem item)
            : base(item.DisplayName)
        {
            this.item = item;
        }

        public MiscAssignerArgs.ProductionAutomationDestMenuItem Item
        {
            get { return item; }
        }
    }

    public class ProductionAutomationDestMenuViewModel : ContainerViewModel
    {
        private readonly global::ViewModel.ProjectScopeStubLoader pathSelectBuilder;
        private readonly PathLabelsMonitor pathLabels = new PathLabelsMonitor();
        public ProductionAutomationDestMenuViewModel()
            : base()
        {
            pathSelectBuilder = new global::ViewModel.ProjectScopeStubLoader(pathLabels);
            // The list is built once before the handler is attached, so the static property is
            // already set before any change event arrives.
            RebuildDisplayList();
            pathSelectBuilder.queryCache += OnPathSelectChanged;
        }

        /// <summary>
        /// Static, so every instance writes the same list and the most recent rebuild wins.
        /// </summary>
        public static List<MenuListNode> ProductionAutomationDestDisplayList { get; private set; }

        void OnPathSelectChanged(object sender, EventArgs e)
        {
            UIUtils.ViewModel.UpdateUI(() => this.RebuildDisplayList());
        }

        public override void Load()
        {
            base.Load();

            pathSelectBuilder.PublishDockingPane();
        }

        private void RebuildDisplayList()
        {
            ProductionAutomationDestDisplayList = BuildDisplayList();
            RaiseDisplayListChanged();
        }

        private List<MenuListNode> BuildDisplayList()
        {
            var displayList = new List<MenuListNode>()
            {
                global::ViewModel.ClientLayoutStubLoader.urlList, pathSelectBuilder.FormatDomain()
            };
            return displayList;
        }

        public event EventHandler ProductionAutomationDestDisplayListChanged;

        private void RaiseDisplayListChanged()
        {
            EventHandler handler = this.ProductionAutomationDestDisplayListChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
