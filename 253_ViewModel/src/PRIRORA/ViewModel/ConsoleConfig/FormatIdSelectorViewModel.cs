using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// One format choice of a path in the console configuration: the format it offers, whether it
    /// is the path's format, whether the path's type allows it, and whether the screen is being
    /// edited. Written from its callers (PathInstanceViewModel; 109's and 025's path instance
    /// controls read its Id).
    /// </summary>
    public class FormatIdSelectorViewModel : UIFramework.ViewModel
    {
        private FormatId id;
        private bool isCurrentFormat;
        private bool isAvailable;
        private bool isEditable;

        public FormatIdSelectorViewModel(FormatId id, bool isCurrentFormat, bool isAvailable)
        {
            Update(id, isCurrentFormat, isAvailable);
        }

        public FormatId Id
        {
            get { return id; }
            private set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }

        public bool IsCurrentFormat
        {
            get { return isCurrentFormat; }
            set
            {
                isCurrentFormat = value;
                OnPropertyChanged("IsCurrentFormat");
            }
        }

        public bool IsAvailable
        {
            get { return isAvailable; }
            private set
            {
                isAvailable = value;
                OnPropertyChanged("IsAvailable");
            }
        }

        public bool IsEditable
        {
            get { return isEditable; }
            private set
            {
                isEditable = value;
                OnPropertyChanged("IsEditable");
            }
        }

        public void Update(FormatId formatId, bool isCurrent, bool available)
        {
            Id = formatId;
            IsCurrentFormat = isCurrent;
            IsAvailable = available;
        }

        public void SetEditable(bool editable)
        {
            IsEditable = editable;
        }
    }
}
