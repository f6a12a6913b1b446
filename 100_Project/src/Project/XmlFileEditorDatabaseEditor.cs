/*
 * Declares an internal two-member enum whose values are implicitly numbered from zero.
 */
namespace Project
{
    internal enum XmlFileEditorDatabaseEditor
    {
        /// <summary>
        /// Value 0, so a default instance of this enum equals this member.
        /// </summary>
        outputID,
        firstLog
    }
}
