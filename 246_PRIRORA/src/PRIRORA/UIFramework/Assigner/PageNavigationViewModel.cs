using AttachedCommandBehavior;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// One page button of a page navigation panel: its name, whether the page exists, is selected
    /// and may be selected, and the command that selects it.
    /// </summary>
    public class PageNavigationViewModel : ViewModel
    {
        private string name = string.Empty;
        private bool exists;
        private bool isSelected;
        private bool isSelectable;

        public PageNavigationViewModel(SimpleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SimpleCommand SelectCommand { get; private set; }

        public string Name
        {
            get { return name; }
            set
            {
                if (value == name)
                    return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool Exists
        {
            get { return exists; }
            set
            {
                if (value == exists)
                    return;
                exists = value;
                OnPropertyChanged(nameof(Exists));
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected)
                    return;
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsSelectable
        {
            get { return isSelectable; }
            set
            {
                if (value == isSelectable)
                    return;
                isSelectable = value;
                OnPropertyChanged(nameof(IsSelectable));
            }
        }
    }
}
