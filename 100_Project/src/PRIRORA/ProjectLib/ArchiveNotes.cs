using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using            PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Class that holds the notes we include with the archive and any required machinery.
    /// </summary>
    public class ArchiveNotes : FileSerializableObject<ArchiveNotes>
    {
        /// <summary>
        /// The notes that the user writes for the source code.
        /// </summary>
        public string UserEditableNotes
        { get; set; }
    }
}
