namespace PRIRORA.UIFramework
{
    /// <summary>
    /// A collection of switches where at most one switch can be on at a time.
    /// Turning a switch on turns the previously active one off.
    /// </summary>
    public class IntercancellingSwitchCollection
    {
        private const int NoSelection = -1;
        private int m_selectedIndex = NoSelection;

        public IntercancellingSwitchCollection()
        {
        }

        /// <summary>
        /// Gets/sets whether the switch at the given index is on.
        /// </summary>
        public bool this[int index]
        {
            // With no selection the index is -1, so every index reads as off unless -1 itself is
            // passed in.
            get { return m_selectedIndex == index; }
            set
            {
                if(!value)
                {
                    // Turning off a switch that is not the selected one leaves the selection
                    // unchanged.
                    if(index == m_selectedIndex)
                        m_selectedIndex = NoSelection;
                    return;
                }
                // Turning a switch on replaces the selection, which turns the previous switch off;
                // the index is not range checked.
                m_selectedIndex = index;
            }
        }

        /// <summary>
        /// Turns all switches off.
        /// </summary>
        public void Reset()
        {
            m_selectedIndex = NoSelection;
        }
    }
}
