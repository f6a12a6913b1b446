/*
 * Wraps a soft-key function item as a menu-tree node, adding a separate label for its button that
 * raises a change notification when replaced.
 */
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.UIFramework
{
    public class FunctionMenuListNode : MenuListNode
    {
        private readonly SoftKeyFunctionMenuItem m_item;

        private string m_buttonDisplayString;

        public FunctionMenuListNode(SoftKeyFunctionMenuItem item)
            : base(item.DisplayName, "")
        {
            // Only an empty ButtonDisplayName falls back to the item's DisplayName:
            // ButtonDisplayName "" with DisplayName "Gain" shows "Gain" on the button.
            m_buttonDisplayString = item.ButtonDisplayName != string.Empty ? item.ButtonDisplayName : item.DisplayName;
            m_item = item;
        }

        /// <summary>
        /// The SoftKeyFunctionMenuItem that describes the node
        /// </summary>
        public SoftKeyFunctionMenuItem Item { get { return m_item; } }

        public string ButtonDisplayString
        {
            get { return m_buttonDisplayString; }
            set
            {
                m_buttonDisplayString = value;
                OnPropertyChanged("ButtonDisplayString");
            }
        }
    }
}
