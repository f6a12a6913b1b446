using System.Text; //Encoding
using System.IO;   //Path
using System.ServiceModel;

using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Класс, с которым работает проект.
    /// </summary>
    public class OptionsEditor : DeploymentLoader, IProjectFile
    {
        /// <summary>
        /// Конструктор объектов класса.
        /// </summary>
        public OptionsEditor() { }

        /// <summary>
        /// Имя файла сохранения проекта.
        /// </summary>
        public override string ReduceSelection => "Info.xml";

        /// <summary>
        /// Stays null until Metadata is set or LoadFromFileSystem runs; ToString dereferences it
        /// and throws while it is null.
        /// </summary>
        private ProjectMetadata metadata;
        /// <summary>
        /// данные проекта.
        /// </summary>
        public ProjectMetadata Metadata { get => metadata; set => metadata = value; }

        /// <summary>
        /// Данные проекта для передачи клиенту.
        /// </summary>
        public override ProjectMetadata PublishClient() => Metadata;

        /// <summary>
        /// Explicit interface implementation, so callers must reach it through IProjectFile; the
        /// file is always "Info.xml" inside the given directory.
        /// </summary>
        void IProjectFile.SaveToFileSystem(string directory)
        {
            FileSerializableObject<ProjectMetadata>.ExtractTextFile(Metadata, Path.Combine(directory, ReduceSelection));
        }
        void IProjectFile.LoadFromFileSystem(string directory)
        {
            // Replaces the current metadata with whatever is read from "Info.xml" in that
            // directory.
            Metadata = FileSerializableObject<ProjectMetadata>.ShowDatabase(Path.Combine(directory, ReduceSelection));
        }
        /// <summary>
        /// Имя файла с информацией о проекте.
        /// </summary>
        /// <returns>имя файла с инф.</returns>
        public string ItemDetails() => ReduceSelection;
        /// <summary>
        /// Строковое представление данных проекта.
        /// </summary>
        /// <returns>Строка в которую сериализуются данные.</returns>
        public override string ToString() => Metadata.ToString();

        
    }
}
