using System;
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace Project
{
    internal class MenuItemLayoutConditionSet : WorkElement
    {
        private readonly string metadataDir;

        public MenuItemLayoutConditionSet(WorkElement parent, string metadataDirectory)
            : base(parent, "Read client metadata")
        {
            metadataDir = metadataDirectory;
        }

        private static readonly SeverityTraceSource
            Tracer =
                new SeverityTraceSource("ReadMetadataWorkElement", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Validation runs before the wrapper is published, so incompatible metadata never reaches
        /// OutputData or FeedbackData.
        /// </summary>
        protected override void DoTheWork()
        {
            var metadata = ReadTheMetadata();
            TestDataCompatibility(metadata);
            var wrapper = new XmlMetadataWrapper {Metadata = new ProjectMetadata(metadata)};
            OutputData.Add(wrapper);
            FeedbackData.Add(wrapper);
            Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, 
                                  "Showfile metadata:");
            Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, 
                                  metadata.ToLogString());
        }

        /// <summary>
        /// Each failure sets UserErrorMessage before throwing, so the user sees a short reason
        /// while the log keeps the detail.
        /// </summary>
        private ProjectMetadata ReadTheMetadata()
        {
            if (!Directory.Exists(metadataDir))
            {
                Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                    "Cannot find directory \"{0}\"",
                                      metadataDir);
                UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }
            ProjectMetadata metadata;
            try
            {
                metadata = MetadataUtils.LoadMetadataFromDir(metadataDir);
                // A null result is turned into an exception so the catch below logs it and sets
                // the same user message as a parse failure.
                if (metadata == null)
                {
                    throw new NullReferenceException("Null metadata!");
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                    "ReadTheMetadata deserialization failed with {0}", ex);
                UserErrorMessage = "Bad or incompatible data during load.";
                // Rethrow keeps the original exception and stack for the caller.
                throw;
            }
            return metadata;
        }

        /// <summary>
        /// Order matters only for which message the user sees first; any failing check stops the
        /// load.
        /// </summary>
        private void TestDataCompatibility(ProjectMetadata metadata)
        {
            Tracer.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, 
                "TestDataCompatibility: got metadata {0}", 
                                  metadata.ToDiagString());
            CheckModel(metadata);
            CheckMajorVersion(metadata);
            CheckSampleRate(metadata);
        }

        private void CheckModel(ProjectMetadata metadata)
        {
            // The model must be in the list of models this console can load from, not equal to the
            // current model.
            if (
                !ModelShowfileCompatibility.ModelsToLoadFrom.Contains(
                    metadata.SystemModel))
            {
                var dataModel = metadata.SystemModel;
                var currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                    "Cannot load a show from {0} on {1}.", dataModel, currentModel);
                UserErrorMessage =
                    $"Cannot load a showfile from {dataModel} on {currentModel}.";
                throw new InvalidDataException(
                    string.Format("Incompatible showfile data model. Us {0}, data {1}.", currentModel, dataModel));
            }
        }

        private void CheckMajorVersion(ProjectMetadata metadata)
        {
            // Versions up to and including 5 load; 6 or more is rejected as too new. Older
            // versions are allowed.
            if (metadata.MajorVersion > 5)
            {
                Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                    "Incompatible project data major version. Us {0}, data {1}",
                                      5,
                                      metadata.MajorVersion);
                UserErrorMessage =
                    $"Cannot load this show. Version too new (v{metadata.MajorVersion}).";
                throw new InvalidDataException(
                    string.Format(
                                  "Incompatible project data major version. Us {0}, data {1}",
                                  5, metadata.MajorVersion));
            }
        }

        private void CheckSampleRate(ProjectMetadata metadata)
        {
            // The sample rate must match only when the console can neither run interop mode nor
            // process independent of sample rate.
            if (!Options.Options.SupportsInteropMode && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                var currentRate =
                    ((EnumSettingViewer<SampleRate>)SystemSettingsViewer
                        .TheSettingsViewer
                        .CurrentSampleRate).GetValue();
                if (metadata.SystemSampleRate != currentRate)
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                        "Incompatible sample rate. Us {0}, data {1}", currentRate,
                                          metadata.SystemSampleRate);
                    UserErrorMessage =
                        $"Cannot load a show with {metadata.SystemSampleRate.ToDescription()} sample rate on console set to {currentRate.ToDescription()} sample rate.";
                    throw new InvalidDataException(
                        string.Format("Incompatible sample rate. Us {0}, data {1}",
                                      currentRate,
                                      metadata.SystemSampleRate));
                }
            }
        }
    }
}
