using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.UIFramework
{
    /// <summary>
    ///     Represents a node in a tree of menu items. A node can contain 0, 1 or many children.
    /// </summary>
    public class MenuListNode : ViewModel
    {
        /// <summary>
        /// Children are only changed through the methods below; outside code gets the read-only
        /// wrapper, which reflects the same list.
        /// </summary>
        protected readonly ObservableCollection<MenuListNode> m_children;
        private bool m_hasSubMenu;
        private string m_displayString;
        private bool m_isSelected;
        private string m_secondaryDisplayString;
        private object m_parameter;
        private readonly ReadOnlyObservableCollection<MenuListNode> m_readOnlyChildren;
        private bool m_isEnabled = true;

        public MenuListNode(string displayString, string secondaryString = "")
        {
            m_displayString = displayString;
            m_secondaryDisplayString = secondaryString;
            m_children = new ObservableCollection<MenuListNode>();
            m_readOnlyChildren = new ReadOnlyObservableCollection<MenuListNode>(m_children);
            // HasSubMenu is kept in step with the child count through this handler, so every add,
            // remove, insert or move updates it.
            m_children.CollectionChanged += OnChildrenChanged;
        }

        public ReadOnlyObservableCollection<MenuListNode> ReadOnlyChildren
        {
            get { return m_readOnlyChildren; }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Moving a child also raises this, which sets HasSubMenu again and raises its change
            // notification even though the count is unchanged.
            HasSubMenu = m_children != null && m_children.Count > 0;
        }

        /// <summary>
        /// Adds a child to this nodes collection of children.
        /// This method just delegates to the inner ObservableCollection.
        /// </summary>
        /// <param name="child">The new child to add.</param>
        public void AddChild(MenuListNode child)
        {
            m_children.Add(child);
        }

        /// <summary>
        /// Removes a child from this nodes collection of children.
        /// This method just delegates to the inner ObservableCollection.
        /// </summary>
        /// <param name="child">The child to remove.</param>
        public void RemoveChild(MenuListNode child)
        {
            m_children.Remove(child);
        }

        /// <summary>
        /// Removes a child at a specific index from this nodes collection of children.
        /// This method just delegates to the inner ObservableCollection.
        /// </summary>
        /// <param name="index">The index of the child to remove.</param>
        public void RemoveChildAtIndex(int index)
        {
            // This throws when the index is out of range, as the ObservableCollection does.
            m_children.RemoveAt(index);
        }

        /// <summary>
        /// Moves a child from and to the provided indexes in this nodes collection of children.
        /// This method just delegates to the inner ObservableCollection.
        /// </summary>
        /// <param name="oldIndex">The initial index of the child.</param>
        /// <param name="newIndex">The new index of the child.</param>
        public void MoveChild(int oldIndex, int newIndex)
        {
            // Both indexes must be inside the current child range.
            m_children.Move(oldIndex, newIndex);
        }

        public void InsertChild(int index, MenuListNode item) { m_children.Insert(index, item); }

        /// <summary>
        /// Gets/sets the display string for this node.
        /// </summary>
        public virtual string DisplayString
        {
            get { return m_displayString; }
            set
            {
                // The change notification is raised on every set, even when the value is
                // unchanged.
                m_displayString = value;
                OnPropertyChanged("DisplayString");
            }
        }

        /// <summary>
        /// Gets/sets the secondary display string for this node.
        /// Usually used for a unit.
        /// </summary>
        public virtual string SecondaryDisplayString
        {
            get { return m_secondaryDisplayString; }
            set
            {
                m_secondaryDisplayString = value;
                OnPropertyChanged("SecondaryDisplayString");
            }
        }

        /// <summary>
        /// Gets if node has children.
        /// </summary>
        public bool HasSubMenu
        {
            get { return m_hasSubMenu; }

            private set
            {
                m_hasSubMenu = value;
                OnPropertyChanged("HasSubMenu");
            }
        }

        /// <summary>
        /// Gets or sets if the item is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                m_isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Gets or sets if the item is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                m_isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// An optional argument that can be passed to a node.
        /// Useful for e.g. a set command that directly wants a parameter.
        /// </summary>
        public object Parameter
        {
            get { return m_parameter; }
            set
            {
                m_parameter = value;
                OnPropertyChanged("Parameter");
            }
        }
    }
}
