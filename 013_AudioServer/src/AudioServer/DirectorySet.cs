/*
 * Defines an abstract base for saving presets to a zip file and loading them back from one, plus
 * shared metadata and serialization helpers. The save path runs CheckEmulator, makes a temporary
 * folder, then calls AddTemplate and DetachAction, and on success calls SearchVector, writes the
 * metadata file and zips the folder. The load path unzips into a temporary folder, reads and
 * checks the metadata, then hands the folder to EditSymbol and DisconnectFunction. In both paths
 * the temporary folder is deleted afterwards, even when a step throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.AudioServer.Presets;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Subclasses supply the content steps; the base class fixes the order of those steps and owns
    /// the temporary folder.
    /// </summary>
    internal abstract class PageInvoker
    {
        protected static readonly SeverityTraceSource uriInitialized = new SeverityTraceSource("PresetCommandManager");
        /// <summary>
        /// File name of the metadata entry inside the preset archive; saving writes it and loading
        /// requires it.
        /// </summary>
        public const string lockPosition = "metadata.xml";

        /// <summary>
        /// Builds the preset in a temporary folder and zips it to filePath; nothing is written
        /// unless CheckEmulator and DetachAction both succeed.
        /// </summary>
        public void ShowBitmap(string filePath, PresetCommandArg commandArg, string zipArgument)
        {
            // A false CheckEmulator cancels the save before any temporary folder is made.
            if (!CheckEmulator())
                return;

            string tempDir = FileSystemFuncs.CreateTempDirectory();
            try
            {
                // Does nothing unless a subclass overrides it; it runs before DetachAction with
                // the target path and the empty folder.
                AddTemplate(filePath, tempDir);
                // A false result skips SearchVector, the metadata and the zip, so no file is
                // written at filePath.
                if (DetachAction(tempDir, commandArg, out var automationVersion))
                {
                    SearchVector(tempDir, commandArg);
                    // Metadata is written last, after the subclass content, and holds the version
                    // DetachAction returned.
                    SaveMetadata(tempDir, automationVersion);
                    FileSystemFuncs.Zip(filePath, tempDir, zipArgument);
                }
            }
            finally
            {
                // Runs on both success and exception, so a failed save or load leaves no temporary
                // folder behind.
                FileSystemFuncs.ForceDeleteDir(tempDir);
            }
        }

        protected abstract bool DetachAction(string tempDir, PresetCommandArg commandArg, out int automationVersion);

        public void RemoveResource(string filePath, PresetCommandArg commandArg, int? targetIndex)
        {
            string tempDir = FileSystemFuncs.CreateTempDirectory();
            try
            {
                // The default override unzips the archive; overrides must leave lockPosition in
                // tempDir or ResolveTreeNode throws.
                DeploySymbol(filePath, tempDir);
                // Throws before either subclass step runs if the metadata is missing, unreadable
                // or too new.
                PresetMetadata metadata = ResolveTreeNode(tempDir);
                PresetTypeMetadata presetTypeMetadata = EditSymbol(tempDir, metadata);
                // The subclass receives the checked metadata, the type metadata it built from it,
                // and the optional target index.
                DisconnectFunction(tempDir, commandArg, metadata, presetTypeMetadata, targetIndex);
            }
            finally
            {
                FileSystemFuncs.ForceDeleteDir(tempDir);
            }
        }

        protected abstract void DisconnectFunction(string tempDir, PresetCommandArg commandArg,
            PresetMetadata metadata, PresetTypeMetadata typeMetadata, int? targetIndex);

        protected virtual void DeploySymbol(string filePath, string tempDir)
        {
            FileSystemFuncs.UnZip(filePath, tempDir);
        }

        protected abstract void SearchVector(string tempDir, PresetCommandArg commandArg);

        protected abstract PresetTypeMetadata EditSymbol(string tempDir, PresetMetadata metadata);

        protected virtual void AddTemplate(string filePath, string tempDir)
        {
        }

        /// <summary>
        /// The default lets every save go ahead; an override returning false cancels it with
        /// nothing written.
        /// </summary>
        protected virtual bool CheckEmulator()
        {
            return true;
        }


        public virtual void ToggleDirectory(ValueEventArgs args)
        {
        }

        /// <summary>
        /// Logs the failure and rethrows, so ShowBitmap aborts before zipping and its finally block
        /// cleans up.
        /// </summary>
        private static void SaveMetadata(string tempDir, int automationVersion)
        {
            try
            {
                PresetMetadata presetMetaData = CreateMetadata(automationVersion);
                string metadataPath = Path.Combine(tempDir, lockPosition);
                FileSerializableObject<PresetMetadata>.SerializeViaXmlSerializer(presetMetaData, metadataPath);
            }
            catch (Exception e)
            {
                uriInitialized.TraceEvent(TraceEventType.Error, 0, $"Failed to save preset metadata: {e}");
                throw;
            }
        }

        /// <summary>
        /// Writes data version 1.3; ResolveTreeNode accepts any file whose major version is at most
        /// 1.
        /// </summary>
        private static PresetMetadata CreateMetadata(int automationVersion) => new PresetMetadata
        {
            DataMajorVersion = 1,
            DataMinorVersion = 3,
            Model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue(),
            SystemSoftwareVersion = ProcessUtil.ExecutableFileVersion,
            AutomationVersion = automationVersion,
            DspHardwareVariant = 0
        };

        internal static PresetMetadata ResolveTreeNode(string tempDir)
        {
            // Stays null when the file is absent or deserialization throws; that exception is
            // logged and swallowed here, then reported as the NullReferenceException below.
            PresetMetadata metadata = null;
            try
            {
                string metadataPath = Path.Combine(tempDir, lockPosition);
                if (File.Exists(metadataPath))
                {
                    metadata = FileSerializableObject<PresetMetadata>.DeserializeViaXmlSerializer(metadataPath);
                }
            }
            catch (Exception ex)
            {
                uriInitialized.TraceEvent(TraceEventType.Error, 0,
                    $"GetMetadataFromTempDir: exception {ex}");
            }

            if (metadata == null)
            {
                throw new NullReferenceException("Cannot load preset - incomplete data.");
            }

            // Only the major version is checked: 1.9 loads, while 2.0 is rejected.
            if (metadata.DataMajorVersion > 1)
            {
                throw new InvalidDataException("Cannot load preset - the data is too new.");
            }

            return metadata;
        }

        internal static void ReduceProcess<T>(string path, T value)
        {
            // File.Create overwrites any existing file at path.
            using (Stream stream = File.Create(path))
            {
                new DataContractSerializer(typeof(T), new List<Type> { typeof(T) })
                    .WriteObject(stream, value);
            }
        }

        /// <summary>
        /// Returns default(T) when the file is missing or cannot be read; that is null for a
        /// reference type, so callers must check the result.
        /// </summary>
        internal static T BatchBuildGroup<T>(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    using (Stream fileStream = File.OpenRead(path))
                    {
                        return (T) new DataContractSerializer(typeof(T), new List<Type> { typeof(T) }).ReadObject(
                            fileStream);
                    }
                }
                catch (Exception exception)
                {
                    uriInitialized.TraceEvent(TraceEventType.Error, 0,
                        $"Unable to de-serialize file {path}: exception {exception}");
                }
            }

            return default;
        }
    }
}
