/*
 * Holds a ProjectMetadata object and persists it as the file Info.xml inside a given directory.
 * Through the OptionsListServerLayout interface, ExitPlugin serializes Metadata to that file and
 * BatchBuildIcon replaces Metadata with the object read back. ChangeGroup exposes the file name
 * and FormatDialog exposes the metadata.
 */
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.ComponentModel;
using System.IO;

namespace Project
{
    /// <summary>
    /// Хранитель метаданных проекта.
    /// </summary>
    public class NodeTableServerLayout : WindowFactoryServerLayout, OptionsListServerLayout
    {
        /// <summary>
        /// Метаданные проекта.
        /// </summary>
        private ProjectMetadata metadata;

        #region Конструкторы

        /// <summary>
        /// Конструктор.
        /// </summary>
        public NodeTableServerLayout()
        {
        }

        #endregion



        #region Интерфейс PropertiesStorage


        /// <summary>
        /// Метаданные проекта.
        /// </summary>
        [Browsable(false), ModeProp(WorkModes.Пакетный)]
        public ProjectMetadata Metadata
        {
            get
            {
                return metadata;
            }

            set
            {
                metadata = value;
            }
        }

        /// <summary>
        /// Fixed file name shared by save and load, so both resolve to the same file. For example,
        /// directory "proj" becomes "proj" plus the path separator plus "Info.xml".
        /// </summary>
        public override string RemoveResource
        {
            get
            {
                return "Info.xml";
            }
        }

        public override ProjectMetadata FormatDialog()
        {
            return Metadata;
        }

       
        void OptionsListServerLayout.ExitPlugin(string nextPropStore)
        {

            // Writes whatever Metadata currently holds, including null if nothing was set or
            // loaded.
            FileSerializableObject<ProjectMetadata>.InsertSymbol(Metadata, Path.Combine(nextPropStore, RemoveResource));
            return;
        }

        void OptionsListServerLayout.BatchBuildIcon(string nextPropStore)
        {

            // Overwrites Metadata with the loaded object, so any earlier value is replaced.
            Metadata = FileSerializableObject<ProjectMetadata>.NavigateDialog(Path.Combine(nextPropStore, RemoveResource));
            return;
        }

        public string ChangeGroup()
        {
            return RemoveResource;
        }

        public override string ToString()
        {
            // Returns an empty string while no metadata has been set or loaded.
            return Metadata == null ? string.Empty : Metadata.ToString();
        }

        #endregion
    }
}
