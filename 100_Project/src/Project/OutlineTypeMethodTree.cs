/*
 * Reads project metadata from a directory and rejects data this system cannot load. Reading and
 * all three checks throw after setting UserErrorMessage and logging an error, so the first failure
 * stops the work and leaves no output. The checks cover the data model, the major version and the
 * sample rate. On success the metadata is wrapped once and the same wrapper goes into both
 * OutputData and FeedbackData, where PackageContextMethodTree looks for it.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.ModelCompatibility;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project
{
    class OutlineTypeMethodTree : WorkElement
    {
        static readonly SeverityTraceSource logSource = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);
        readonly string dataPath;

        public OutlineTypeMethodTree
                (WorkElement owner, string path)
            : base(owner, "Read client metadata")
        {
            dataPath = path;
        }

        protected override void DoTheWork()
        {
            // Reading throws if the directory is missing or the data cannot be loaded, so
            // RebuildTemplate only ever sees non-null metadata.
            var metadata = UnregisterXmlFile();

            RebuildTemplate(metadata);

            // A new ProjectMetadata is built from the loaded one for the wrapper, while the
            // logging below still uses the loaded object.
            var feedMetadata = new XmlMetadataWrapper { Metadata = new ProjectMetadata(metadata) };

            OutputData.Add(feedMetadata);
            FeedbackData.Add(feedMetadata);


            logSource.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            logSource.TraceEvent(TraceEventType.Information, 0, metadata.ToLogString());
        }

        private ProjectMetadata UnregisterXmlFile()
        {
            // A missing directory is reported with its own message and never reaches the
            // load-failure handler below.
            if (!Directory.Exists(dataPath))
            {
                logSource.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", dataPath);
                UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            ProjectMetadata metadata;
            try
            {
                metadata = MetadataUtils.LoadMetadataFromDir(dataPath);
                // A null result is turned into an exception inside the try, so it gets the same
                // log line and user message as a failed deserialization.
                if (metadata == null)
                {
                    throw new NullReferenceException("Null metadata!");
                }
            }
            catch (Exception e)
            {
                logSource.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", e);
                UserErrorMessage = "Bad or incompatible data during load.";
                // The bare throw rethrows the original exception with its stack, after
                // UserErrorMessage has been replaced with the load-failure text.
                throw;
            }
            return metadata;
        }

        private void RebuildTemplate(ProjectMetadata metadata)
        {
            // The checks run in a fixed order, so if data fails more than one, the user sees the
            // model message first, then the version message, then the sample-rate message.
            logSource.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metadata.ToDiagString());

            DisconnectStore(metadata);

            CopyStore(metadata);

            PrintView(metadata);
        }

        private void DisconnectStore(ProjectMetadata metadata)
        {
            // Only models listed in ModelsToLoadFrom pass. The current system model is read only
            // to build the messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel))
            {
                Model showfileModel = metadata.SystemModel;
                Model thisSystemModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

                logSource.TraceEvent(TraceEventType.Error, 0,
                    "Cannot load a show from {0} on {1}.", showfileModel, thisSystemModel);
                UserErrorMessage = string.Format("Cannot load a showfile from {0} on {1}.", showfileModel, thisSystemModel);
                throw new InvalidDataException($"Incompatible showfile data model. Us {thisSystemModel}, data {showfileModel}.");
            }
        }

        private void CopyStore(ProjectMetadata metadata)
        {
            // Only a maximum is checked. For example, major version 5 passes and 6 is rejected
            // with "Version too new (v6)". Lower versions are left to the loaders chosen in
            // PackageContextMethodTree.
            if (metadata.MajorVersion > 5)
            {
                logSource.TraceEvent(TraceEventType.Error, 0,
                    "Incompatible project data major version. Us {0}, data {1}",
                    5,
                    metadata.MajorVersion);
                UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", metadata.MajorVersion);
                throw new InvalidDataException(
                    $"Incompatible project data major version. Us {5}, data {metadata.MajorVersion}");
            }
        }

        private void PrintView(ProjectMetadata metadata)
        {
            // The sample rate must match only when the system supports neither interop mode nor
            // sample-rate-agnostic processing. If either option is true, any saved rate is
            // accepted.
            if ((!Options.Options.SupportsInteropMode) && (!Options.Options.HasSampleRateAgnosticProcessingCapabilities))
            {
                SampleRate systemSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                if (metadata.SystemSampleRate != systemSampleRate)
                {
                        logSource.TraceEvent(TraceEventType.Error, 0,
                            "Incompatible sample rate. Us {0}, data {1}", systemSampleRate, metadata.SystemSampleRate);
                        UserErrorMessage = string.Format("Cannot load a show with {0} sample rate on console set to {1} sample rate.", metadata.SystemSampleRate.ToDescription(), systemSampleRate.ToDescription());
                        throw new InvalidDataException(
                            $"Incompatible sample rate. Us {systemSampleRate}, data {metadata.SystemSampleRate}");
                    }
            }
        }
    }
}
