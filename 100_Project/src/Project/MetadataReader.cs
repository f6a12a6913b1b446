namespace Project
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.NetworkTypes;

    using Options;

    using PRIRORA.ProjectLib;

    using PRIRORA.Severity;

    using PRIRORA.RalneRen.Platform;
    using PRIRORA.RalneRen.Platform.ModelCompatibility;
    using PRIRORA.RalneRen.Platform.SettingsViewer;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Reads the show's metadata from a directory and rejects it before any client data is touched
    /// if the model, major version or sample rate does not fit this console.
    /// </summary>
    internal class MetadataReader : WorkElement
    {
        private static readonly SeverityTraceSource ReadMetadataWorkElement =
            new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);
        /// <summary>The directory holding the metadata.</summary>  
        private readonly string metadataDirectory;
        
        public MetadataReader(
            WorkElement parent, 
            string directory)
            : base(
                parent,
                "Read client metadata")
        {
            this.metadataDirectory = directory;
        }

        /// <summary>
        /// Validation runs before the datum is published, so a failing check leaves both OutputData
        /// and FeedbackData empty and the caller sees no metadata.
        /// </summary>
        protected override void DoTheWork()
        {
            var projectMetadata = ReadTheMetadata();

            TestDataCompatibility(projectMetadata);
            
            var datum = new XmlMetadataWrapper
            {
                Metadata = new ProjectMetadata(projectMetadata)
            };

            // The same wrapper goes to OutputData for the next step and to FeedbackData for the
            // caller of this work.
            this.OutputData.Add(datum);
            this.FeedbackData.Add(datum);

            MetadataReader.ReadMetadataWorkElement.TraceEvent(
                TraceEventType.Information,
                0,
                "Showfile metadata:");
            MetadataReader.ReadMetadataWorkElement.TraceEvent(
                TraceEventType.Information, 0,
                projectMetadata.ToLogString());
        }

        /// <summary>
        /// Each failure sets UserErrorMessage before throwing, so the user sees a short reason
        /// while the trace holds the full exception.
        /// </summary>
        private ProjectMetadata ReadTheMetadata()
        {
            if (!Directory.Exists(this.metadataDirectory))
            {
                MetadataReader.ReadMetadataWorkElement.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Cannot find directory \"{0}\"",
                    this.metadataDirectory);

                this.UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException(
                    "No directory for client load data.");
            }

            ProjectMetadata ret;
            try
            {
                ret = MetadataUtils.LoadMetadataFromDir(
                    this.metadataDirectory);
                // A null result is turned into an exception so it takes the same logging and
                // user-message path as a failed deserialization.
                if (ret == null)
                {
                    throw new NullReferenceException(
                        "Null metadata!");
                }
            }
            catch (Exception e)
            {
                MetadataReader.ReadMetadataWorkElement.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ReadTheMetadata deserialization failed with {0}",
                    e);

                this.UserErrorMessage = "Bad or incompatible data during load.";
                // Rethrows the original exception so its type and stack reach the caller
                // unchanged.
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Order matters only for which message the user sees first: model, then major version,
        /// then sample rate.
        /// </summary>
        private void TestDataCompatibility(ProjectMetadata projectMetadata)
        {
            MetadataReader.ReadMetadataWorkElement.TraceEvent(
                TraceEventType.Verbose,
                0,
                "TestDataCompatibility: got metadata {0}",
                projectMetadata.ToDiagString());

            CheckModel(projectMetadata);

            CheckMajorVersion(projectMetadata);

            CheckSampleRate(projectMetadata);
        }

        /// <summary>
        /// The list of loadable models is checked against the file's model, not against the current
        /// console model; the current model is only read for the messages.
        /// </summary>
        private void CheckModel(ProjectMetadata projectMetadata)
        {
            if (
                !ModelShowfileCompatibility.ModelsToLoadFrom.Contains(
                    projectMetadata.SystemModel))
            {
                Model modelData = projectMetadata.SystemModel;
                Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer
                                                             .CurrentModel.GetValue();
                MetadataReader.ReadMetadataWorkElement.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Cannot load a show from {0} on {1}.",
                    modelData,
                    currentModel);

                this.UserErrorMessage =
                    $"Cannot load a showfile from {modelData} on {currentModel}.";
                throw new InvalidDataException(
                    $"Incompatible showfile data model. Us {currentModel}, data {modelData}.");
            }
        }

        private void CheckMajorVersion(ProjectMetadata projectMetadata)
        {
            // Major versions up to 5 load; 6 or higher is refused. The 5 here also appears in both
            // messages and must change with it.
            if (projectMetadata.MajorVersion > 5)
            {
                // bad data
                MetadataReader.ReadMetadataWorkElement.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Incompatible project data major version. Us {0}, data {1}",
                    5,
                    projectMetadata.MajorVersion);

                this.UserErrorMessage = $"Cannot load this show. Version too new (v{projectMetadata.MajorVersion}).";
                throw new InvalidDataException(
                    $"Incompatible project data major version. Us {5}, data {projectMetadata.MajorVersion}");
            }
        }

        private void CheckSampleRate(ProjectMetadata projectMetadata)
        {
            // The sample rate must match exactly only when the console neither supports interop
            // mode nor has sample-rate-agnostic processing; otherwise any rate is accepted.
            if (!Options.SupportsInteropMode && !Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                SampleRate currentSampleRate =
                    SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                if (projectMetadata.SystemSampleRate != currentSampleRate)
                {
                    // bad data
                    MetadataReader.ReadMetadataWorkElement.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Incompatible sample rate. Us {0}, data {1}",
                        currentSampleRate,
                        projectMetadata.SystemSampleRate);
                    
                    this.UserErrorMessage =
                        $"Cannot load a show with {projectMetadata.SystemSampleRate.ToDescription()} sample rate on console set to {currentSampleRate.ToDescription()} sample rate.";
                    throw new InvalidDataException(
                        $"Incompatible sample rate. Us {currentSampleRate}, data {projectMetadata.SystemSampleRate}");
                }
            }
        }
    }



}
