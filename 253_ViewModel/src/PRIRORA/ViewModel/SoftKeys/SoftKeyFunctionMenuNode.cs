using System.Collections.ObjectModel;
using System.Collections.Specialized;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.SoftKeys
{
    /// <summary>
    /// Represents a node in the Soft Key Menu
    /// </summary>
    public class SoftKeyFunctionMenuNode : PRIRORA.UIFramework.ViewModel
    {
        #region Locals and constructors

        /// <summary>
        /// Function menu item
        /// </summary>
        private readonly SoftKeyFunctionMenuItem _item;

        /// <summary>
        /// Child nodes
        /// </summary>
        private readonly ObservableCollection<SoftKeyFunctionMenuNode> _children;

        /// <summary>
        /// <see cref="HasSubMenu"/> backer
        /// </summary>
        private bool _hasSubMenu;

        /// <summary>
        /// <see cref="DisplayString"/> backer
        /// </summary>
        private string _displayString;

        /// <summary>
        /// <see cref="IsEnabled"/> backer
        /// </summary>
        private bool _isEnabled;

        /// <summary>
        /// <see cref="IsSelected"/> backer
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// <see cref="ReadOnlyChildren"/> backer
        /// </summary>
        private ReadOnlyObservableCollection<SoftKeyFunctionMenuNode> _readOnlyChildren;

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftKeyFunctionMenuNode"/> class
        /// </summary>
        /// <param name="item"><see cref="Item"/> value</param>
        public SoftKeyFunctionMenuNode(SoftKeyFunctionMenuItem item)
        {
            // The item must not be null; its display name is copied once, so later changes to the
            // item do not update DisplayString.
            _displayString = item.DisplayName;
            _item = item;
            _children = new ObservableCollection<SoftKeyFunctionMenuNode>();
            // Callers get a read-only view, so children can only be added through AddChild, which
            // keeps HasSubMenu in step.
            ReadOnlyChildren = new ReadOnlyObservableCollection<SoftKeyFunctionMenuNode>(_children);
            _children.CollectionChanged += CollectionChanged;
        }
        #endregion

        #region Properties

        public SoftKeyFunctionMenuItem Item
        {
            get{ return _item; }
        }

        public ReadOnlyObservableCollection<SoftKeyFunctionMenuNode> ReadOnlyChildren
        {
            get{ return _readOnlyChildren; } 
            private set{ _readOnlyChildren = value; }
        }
        #endregion

        /// <summary>
        /// Handles collection change
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // HasSubMenu is recomputed on every change of the child list, so it is true exactly
            // when at least one child exists.
            HasSubMenu = _children != null && _children.Count > 0;
        }

        /// <summary>
        /// Adds a <see cref="SoftKeyFunctionMenuItem"/> as a child of this
        /// </summary>
        /// <param name="child">Child to be added</param>
        public void AddChild(SoftKeyFunctionMenuNode child)
        {
            _children.Add(child);
        }

        /// <summary>
        /// Gets or sets the string to display for this node
        /// </summary>
        public string DisplayString
        {
            get
            {
                return _displayString;
            }

            set
            {
                _displayString = value;
                // Each setter stores the value and then raises a change for that property name so
                // bound display elements refresh; the name must match the property.
                OnPropertyChanged("DisplayString");
            }
        }

        /// <summary>
        /// Gets whether this node has a sub-menu
        /// </summary>
        public bool HasSubMenu
        {
            get
            {
                return _hasSubMenu;
            }

            // The setter is private because HasSubMenu follows the child count and is never set
            // from outside.
            private set
            {
                _hasSubMenu = value;
                OnPropertyChanged("HasSubMenu");
            }
        }

        /// <summary>
        /// Gets or sets whether a sub-menu item has enabled status
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Gets or sets whether a sub-menu item is selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
