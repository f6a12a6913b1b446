using System.Collections.ObjectModel;
using System.ComponentModel;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.ProductionAutomation
{
    /// <summary>
    /// Node in a production automation destination menu structure.
    /// </summary>
    public class ProductionAutomationDestMenuNode : UIFramework.ViewModel
    {
        #region Fields

        private readonly ProductionAutomationDestMenuItem _item;

        private readonly ObservableCollection<ProductionAutomationDestMenuNode> _children;

        #endregion


        #region Properties

        /// <summary>
        /// Invariant display string for assigner button.
        /// </summary>
        private string _displayString;
        public string DisplayString
        {
            get { return _displayString; }
            set
            {
                _displayString = value;
                RebuildFunction("DisplayString");
            }
        }

        /// <summary>
        /// True when button has sub menu.
        /// </summary>
        private bool _hasSubMenu;
        public bool HasSubMenu
        {
            get
            {
                return _hasSubMenu;
            }

            private set
            {
                _hasSubMenu = value;
                RebuildFunction("HasSubMenu");
            }
        }

        /// <summary>
        /// True when button is enabled.
        /// </summary>
        private bool _isEnabled;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                _isEnabled = value;
                RebuildFunction("IsEnabled");
            }
        }

        /// <summary>
        /// True when function is active now.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;
                RebuildFunction("IsSelected");
            }
        }

        /// <summary>
        /// The menu item for this node.
        /// </summary>
        public ProductionAutomationDestMenuItem Item
        {
            get { return _item; }
        }

        /// <summary>
        /// All children of this node.
        /// </summary>
        public ObservableCollection<ProductionAutomationDestMenuNode> ChildrenNodes
        {
            get { return _children; }
        }

        /// <summary>
        /// Read-only collection of children.
        /// </summary>
        private ReadOnlyObservableCollection<ProductionAutomationDestMenuNode> _readOnlyChildren;
        public ReadOnlyObservableCollection<ProductionAutomationDestMenuNode> ReadOnlyChildren
        {
            get { return _readOnlyChildren; }
            private set { _readOnlyChildren = value; }
        }
        #endregion


        #region constructor and initializers
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="item">Item corresponding to this node. Must not be null.</param>
        public ProductionAutomationDestMenuNode(ProductionAutomationDestMenuItem item)
        {
            _displayString = item.DisplayName;
            _item = item;

            _children = new ObservableCollection<ProductionAutomationDestMenuNode>();
            // A read-only wrapper over the same list. It tracks later adds, so callers see
            // children but can change them only through AddChild and RemoveChild.
            ReadOnlyChildren = new ReadOnlyObservableCollection<ProductionAutomationDestMenuNode>(_children);

            // HasSubMenu is kept in step with the child count on every add, remove or reset. A
            // node starts with HasSubMenu false.
            _children.CollectionChanged +=
                (sender, e) => HasSubMenu = _children != null && _children.Count > 0;
        }
        #endregion


        /// <summary>
        /// Adds a child node.
        /// </summary>
        /// <param name="child">Child to be added.</param>
        public void AddChild(ProductionAutomationDestMenuNode child)
        {
            _children.Add(child);
        }

        /// <summary>
        /// Removes a child node.
        /// </summary>
        /// <param name="child">Child to be removed.</param>
        public void RemoveChild(ProductionAutomationDestMenuNode child)
        {
            _children.Remove(child);
        }
    }
}
