using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A file path shown as text (the showfile's path or name): holds the string its function displays,
    /// starting from the one it is made with, and tells when it changes.
    /// </summary>
    public class UriStringViewModel : AssignerControlViewModel
    {
        private string uriString;

        public UriStringViewModel(string uriString)
        {
            this.uriString = uriString ?? string.Empty;
        }

        public string UriString
        {
            get { return uriString; }
            private set
            {
                if (value == uriString)
                    return;
                uriString = value;
                OnPropertyChanged(nameof(UriString));
                UriStringChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler UriStringChanged;

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is TextValueEventArgs textArgs)
            {
                UriString = textArgs.TxtValue ?? string.Empty;
            }
        }
    }
}
