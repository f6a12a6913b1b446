/*
 * Reads project metadata from a directory and rejects data this system cannot load. DoTheWork
 * reads the metadata, then runs the model, version and sample-rate checks in that order. It then
 * wraps a new ProjectMetadata built from the metadata and adds the wrapper to both the output and
 * the feedback data. ActionScopeDatabaseEditor.ReadMetadata takes the first such wrapper from the
 * output. Every failure sets UserErrorMessage and throws, so nothing reaches the output.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;
using ProjectMetadata = PRIRORA.ProjectLib.ProjectMetadata;

namespace Project
{
    internal class ToolbarScopeDatabaseEditor : WorkElement
    {
        #region PALogData

        static readonly SeverityTraceSource log = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);

        #endregion

        #region PAPrivateInterfaces


        private readonly string metadataDir;

        #endregion PAPrivateInterfaces

        #region PAPublicInterfaces

        public ToolbarScopeDatabaseEditor(WorkElement parent, string dataDir)
            : base(parent, "Read client metadata")
        {
            metadataDir = dataDir;
        }

        protected override void DoTheWork()
        {
            ProjectMetadata metadata = ReadTheMetadata();

            TestDataCompatibility(metadata);

            XmlMetadataWrapper wrapper = new XmlMetadataWrapper
            {
                Metadata = new ProjectMetadata(metadata)
            };

            OutputData.Add(wrapper);
            // The same wrapper object goes into both lists.
            FeedbackData.Add(wrapper);

            log.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            log.TraceEvent(TraceEventType.Information, 0, metadata.ToLogString());
        }
        #endregion PAPublicInterfaces

        private ProjectMetadata ReadTheMetadata()
        {
            // Checked outside the try, so a missing directory keeps its own user message rather
            // than the deserialization one.
            if (!Directory.Exists(metadataDir))
            {
                log.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", metadataDir);

                UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            /* Read the metdata - version may differ. */
            ProjectMetadata metadata;
            try
            {
                metadata = MetadataUtils.LoadMetadataFromDir(metadataDir);
                if (metadata == null)
                {
                    // A null result is turned into an exception inside the try, so it gets the
                    // same log entry and user message as a failed deserialization.
                    throw new System.NullReferenceException("Null metadata!");
                }
            }
            catch (System.Exception deserializationException)
            {
                log.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", deserializationException);

                UserErrorMessage = "Bad or incompatible data during load.";
                // throw; keeps the original exception and stack trace for the caller.
                throw;
            }

            return metadata;
        }

        private void TestDataCompatibility(ProjectMetadata metadata)
        {
            log.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metadata.ToDiagString());

            /* Do we load from this system? */
            TestModelCompatibility(metadata);

            /* Data can only be compatible with the same packaging version. */
            TestVersionCompatibility(metadata);

            /* Data can only be loaded if sample rate agnostic mode or we support interop mode (which allows for 
             * mixing of hardware); otherwise the sample rates must match.
             */
            TestSampleRateCompatibility(metadata);
        }

        private void TestModelCompatibility(ProjectMetadata metadata)
        {
            // Only the archive's model decides the result; the current model is read just for the
            // messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel))
            {
                Model model = metadata.SystemModel;
                Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

                log.TraceEvent(TraceEventType.Error, 0, "Cannot load a show from {0} on {1}.", model, currentModel);
                UserErrorMessage = string.Format("Cannot load a showfile from {0} on {1}.", model, currentModel);

                throw new InvalidDataException(string.Format("Incompatible showfile data model. Us {0}, data {1}.",
                    currentModel, model));
            }
        }

        private void TestVersionCompatibility(ProjectMetadata metadata)
        {
            // Any major version of 5 or less passes, and CleanDirectory then uses one loader for 1
            // or lower, another for 2 to 4, and a third for 5. Example: version 6 fails with the
            // message "Version too new (v6)."
            if (metadata.MajorVersion > 5)
            {
                log.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}",
                    5, metadata.MajorVersion);

                UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", metadata.MajorVersion);

                throw new InvalidDataException(string.Format("Incompatible project data major version. Us {0}, data {1}",
                    5, metadata.MajorVersion));
            }
        }

        private void TestSampleRateCompatibility(ProjectMetadata metadata)
        {
            // A matching sample rate is required only when the system supports neither interop
            // mode nor sample-rate agnostic processing. If either is available, any rate is
            // accepted.
            if (!Options.Options.SupportsInteropMode && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                SampleRate currentSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

                // The rates must be exactly equal. The user message shows each rate's description
                // text.
                if (metadata.SystemSampleRate != currentSampleRate)
                {
                    log.TraceEvent(TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}",
                        currentSampleRate, metadata.SystemSampleRate);

                    UserErrorMessage = string.Format("Cannot load a show with {0} sample rate on console set to {1} sample rate.",
                        metadata.SystemSampleRate.ToDescription(), currentSampleRate.ToDescription());

                    throw new InvalidDataException(string.Format("Incompatible sample rate. Us {0}, data {1}",
                    currentSampleRate, metadata.SystemSampleRate));
                }
            }
        }
    }
}
