/*
 * Carries the FilterUpdateItem-to-EditType map for a filter selection change. The constructor
 * keeps the caller's dictionary reference, so ItemStates reflects any later changes made to that
 * dictionary.
 */
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.ViewModel.CueAutomation
{
    using System;
    using NetworkTypes;

    /// <summary>
    /// Filter selection changed event args
    /// </summary>
    public class FilterSelectionChangedEventArgs : EventArgs
    {
        private readonly Dictionary<FilterUpdateItem, EditType> m_itemStates;

        public FilterSelectionChangedEventArgs(Dictionary<FilterUpdateItem, EditType> itemStates)
        {
            m_itemStates = itemStates;
        }

        public Dictionary<FilterUpdateItem, EditType> ItemStates
        {
            get
            {
                return m_itemStates;
            }
        }

        public override String ToString()
        {
            // Writes a "Selections:" header, then one "[item]:editType" line per entry in the
            // dictionary's enumeration order.
            StringBuilder stringBuilder = new StringBuilder("Selections:\n\r");

            foreach (KeyValuePair<FilterUpdateItem, EditType> kvp in this.ItemStates)
            {
                stringBuilder.AppendLine(string.Format("[{0}]:{1}", kvp.Key, kvp.Value));
            }

            return stringBuilder.ToString();
        }
    }
}
