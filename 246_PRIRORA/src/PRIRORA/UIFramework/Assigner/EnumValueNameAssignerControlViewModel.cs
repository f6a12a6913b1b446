using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Base of the controls that show an enum value by name, list the names that may be chosen and
    /// request a value by name; derived controls read their prepares and displays.
    /// </summary>
    public abstract class EnumValueNameAssignerControlViewModel : AssignerControlViewModel, IValueNameDisplayAndSelection
    {
        private static readonly ReadOnlyObservableCollection<string> NoValueNames =
            new ReadOnlyObservableCollection<string>(new ObservableCollection<string>());

        private string valueName = string.Empty;
        private ReadOnlyObservableCollection<string> validValueNames = NoValueNames;

        public string ValueName
        {
            get { return valueName; }
            protected set
            {
                if (value == valueName)
                    return;
                valueName = value;
                OnPropertyChanged(nameof(ValueName));
            }
        }

        public ReadOnlyObservableCollection<string> ValidValueNames
        {
            get { return validValueNames; }
            protected set
            {
                validValueNames = value ?? NoValueNames;
                OnPropertyChanged(nameof(ValidValueNames));
            }
        }

        /// <summary>A value may be chosen while the function takes input.</summary>
        public bool SelectionEnabled
        {
            get { return InputValid == InputValidity.InputValid; }
        }

        public abstract void RequestSetValue(string stringValueName);

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(InputValid))
                base.OnPropertyChanged(nameof(SelectionEnabled));
        }
    }
}
