using System.ComponentModel;

namespace PRIRORA.NetworkTypes.Project.Remote
{
    /// <summary>
    /// Describes what type of file operation is to be performed. We use these
    /// constants rather than use the equivalent constants within the various
    /// Windows API to avoid having a source code dependency on specific Windows
    /// creational or activateion APIs.
    /// </summary>
    public enum RemoteOperationType
    {
        /// <summary>
        /// Just a default - don't use.
        /// </summary>
        None,

        /// <summary>
        /// Load the old project.
        /// </summary>
        [Description("Load")]
        Load,

        /// <summary>
        /// Save the project.
        /// </summary>
        [Description("Save")]
        Save,

        /// <summary>
        /// Load from template.
        /// </summary>
        [Description("Load from Template")]
        LoadTemplate,

        /// <summary>
        /// Save template.
        /// </summary>
        [Description("Save Template")]
        SaveTemplate,

        /// <summary>
        /// Clear the project.
        /// </summary>
        [Description("Clear")]
        Clear,

        /// <summary>
        /// Update notes.
        /// </summary>
        [Description("Update Notes")]
        UpdateNotes
    }
}
