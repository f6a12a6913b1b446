/*
 * Menu list entry for a soft key function that also carries the text shown on its button.
 */
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.ViewModel.MenuLists
{
    public class FunctionMenuListNode : MenuListNode
    {
        private readonly SoftKeyFunctionMenuItem  item;
        private string buttonDisplayString;

        public FunctionMenuListNode(SoftKeyFunctionMenuItem item)
            : base(item.DisplayName)
        {
            // An empty ButtonDisplayName falls back to DisplayName; item must not be null, because
            // base already reads it.
            this.buttonDisplayString = item.ButtonDisplayName != string.Empty
                                           ? item.ButtonDisplayName
                                           : item.DisplayName;
            this.item = item;
        }

        public SoftKeyFunctionMenuItem Item
        {
            get { return item; }
        }

        public string ButtonDisplayString
        {
            get { return buttonDisplayString; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                {
                    buttonDisplayString = value;
                    OnPropertyChanged("ButtonDisplayString");
                }
            }
        }
    }
}
