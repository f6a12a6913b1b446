/*
 * Keeps a local copy of an integer list and passes edits outward. Incoming values reach
 * HandleDisplay and update CurrentValue, which raises IntListChanged and a property change.
 * RequestSetValue sends a new list through EventAssignerControl and leaves CurrentValue as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Control for assigning properties of type List&lt;int&gt; to other .NET property values.
    /// </summary>
    public class IntListAssignerControlViewModel : AssignerControlViewModel
    {
        private List<int> _currentValue = new List<int>();

        public List<int> CurrentValue
        {
            get { return _currentValue; }
            private set
            {
                // Null is ignored, and so is a list with the same elements in the same order:
                // [1,2] replacing [1,2] raises no events, because the check compares contents, not
                // references.
                if (value == null || value.SequenceEqual(_currentValue)) { return; }
                // The incoming list instance itself is kept, not copied.
                _currentValue = value;

                IntListChanged?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged("CurrentValue");
            }
        }
        public event EventHandler IntListChanged;

        public IntListAssignerControlViewModel()
        {
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            // Value events of any other type leave the current list untouched.
            if (valueEventArgs is IntListValueEventArgs args)
            {
                CurrentValue = args.IntListValueAsList;
            }
        }

        public void RequestSetValue(List<int> values)
        {
            if (values == null) { return; }
            EventAssignerControl?.Send(new IntListValueEventArgs(values));
        }
    }
}
