/*
 * Holds a selection flag and a name for a displayable view-model item. It raises a property-change
 * notification only when either value actually changes, and subclasses supply everything else.
 */
namespace PRIRORA.ViewModel.Helper
{
    public abstract class DisplayItem : UIFramework.ViewModel
    {
        /// <summary>
        /// Initialize<see cref="DisplayItem"/> class.
        /// </summary>
        protected DisplayItem () {}

        protected bool m_isSelected;
        protected string m_name;

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // An equal value returns early, so a repeated assignment sends no notification to
                // bindings.
                if (value == IsSelected)
                {
                    return;
                }

                m_isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string Name
        {
            get { return m_name; }
            set
            {
                if (value == m_name)
                {
                    return;
                }

                m_name = value;
                OnPropertyChanged("Name");
            }
        }
    }
}
