using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace PRIRORA.UIFramework.PresetsBrowser
{
    /// <summary>
    /// A single <see cref="PresetUISection"/> view model to be bound to a checkbox in the view
    /// </summary>
    public class SelectedPresetSectionViewModel : ViewModel
    {
        private ICommand selectSectionCommand;
        private PresetUISection section;
        private string sectionName;
        private bool selected;

        /// <summary>
        /// Initializes an instance of this class
        /// </summary>
        /// <param name="section">The preset's <see cref="PresetUISection"/></param>
        /// <param name="cmd">The command to invoke from within <see cref="SelectSectionCommand"/></param>
        public SelectedPresetSectionViewModel(PresetUISection section, ICommand cmd)
        {
            Section = section;
            // Computed once, so SectionName does not follow later changes; Section has only a
            // private setter.
            SectionName = section.FullDisplayName();
            SelectSectionCommand = cmd;
        }

        /// <summary>
        /// The command to invoke when this section is selected by the user
        /// </summary>
        public ICommand SelectSectionCommand
        {
            get { return selectSectionCommand; }
            // Public setter without change notification, so a binding will not see a replaced
            // command.
            set { selectSectionCommand = value; }
        }

        /// <summary>
        /// The <see cref="PresetUISection"/> for this instance
        /// </summary>
        public PresetUISection Section
        {
            get { return section; }
            private set { section = value; }
        }

        /// <summary>
        /// The equivalent string representation of <see cref="Section"/>
        /// </summary>
        public string SectionName
        {
            get { return sectionName; }
            private set { sectionName = value; }
        }

        /// <summary>
        /// Indicates if this section is selected
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                // Raising only on real change avoids feedback loops with two-way checkbox
                // bindings.
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }
    }
}
