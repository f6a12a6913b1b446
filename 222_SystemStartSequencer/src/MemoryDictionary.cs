using System.Windows.Forms;

namespace SystemStartSequencer
{
    /// <summary>
    /// Interface for showing the GUI
    /// </summary>
    public interface MemoryDictionary
    {
        /// <summary>
        /// Shows the user interface.
        /// </summary>
        void ChangeWindow();

        /// <summary>
        /// whether the UI should be shown to the user or not
        /// </summary>
        bool FindBuilder { get; }

        /// <summary>
        /// Exposed alongside FindBuilder, which says whether the user interface should be shown.
        /// </summary>
        void AddPlugin();
    }
}
