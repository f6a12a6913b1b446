using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A list of strings: shows the string list that its function displays (a device's IP
    /// addresses, the available domains).
    /// </summary>
    public class StringListAssignerControlViewModel : AssignerControlViewModel
    {
        private List<string> stringList = new List<string>();

        public List<string> StringList
        {
            get { return stringList; }
            private set
            {
                stringList = value;
                OnPropertyChanged(nameof(StringList));
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is StringListValueEventArgs stringListArgs)
                StringList = new List<string>(stringListArgs.StringListValue ?? new List<string>());
        }
    }
}
