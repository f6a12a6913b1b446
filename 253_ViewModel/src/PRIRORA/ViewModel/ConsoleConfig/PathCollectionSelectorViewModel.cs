namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The collection the console configuration screen works on: Delete, Move and Copy act on its
    /// paths. A path collection takes the selection as it shows its path instances. Written from its
    /// callers (ConsoleConfigurationViewModel, PathCollectionViewModel).
    /// </summary>
    public class PathCollectionSelectorViewModel : UIFramework.ViewModel
    {
        private UIFramework.ViewModel currentSelectedCollection;

        public UIFramework.ViewModel CurrentSelectedCollection
        {
            get { return currentSelectedCollection; }
            set
            {
                if (ReferenceEquals(currentSelectedCollection, value))
                {
                    return;
                }
                currentSelectedCollection = value;
                OnPropertyChanged("CurrentSelectedCollection");
            }
        }
    }
}
