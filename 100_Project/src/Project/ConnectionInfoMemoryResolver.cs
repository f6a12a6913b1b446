/*
 * Reads project metadata from a directory, checks that it can be loaded here, and adds a wrapper
 * holding metadata built from it to both OutputData and FeedbackData. The checks run in a fixed
 * order: system model, then major version, then sample rate. The first check that fails sets
 * UserErrorMessage and throws, so nothing is added. A missing directory, or metadata that cannot
 * be read, also ends the work with an exception.
 */
using PRIRORA.NetworkTypes;
using System;
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class ConnectionInfoMemoryResolver : WorkElement
    {
        /// <summary>
        /// The second argument is the data directory to read, while the element's own name is
        /// always "Read client metadata".
        /// </summary>
        public ConnectionInfoMemoryResolver(WorkElement work, string name)
            : base(work, "Read client metadata")
        {
            _clientDataPath = name;
        }

        private readonly string _clientDataPath;
        private static readonly SeverityTraceSource Source = new SeverityTraceSource("ReadMetadataWorkElement", System.Diagnostics.SourceLevels.Information);

        protected override void DoTheWork()
        {
            ProjectMetadata metadata = ReadTheMetadata();
            TestDataCompatibility(metadata);
            // The wrapper holds a ProjectMetadata constructed from the metadata that was read, not
            // the read object itself.
            XmlMetadataWrapper wrapper = new XmlMetadataWrapper {Metadata = new ProjectMetadata(metadata)};
            OutputData.Add(wrapper);
            FeedbackData.Add(wrapper);
            Source.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Showfile metadata:");
            Source.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, metadata.ToLogString());
        }

        private ProjectMetadata ReadTheMetadata()
        {
            if (!Directory.Exists(_clientDataPath))
            {
                Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot find directory \"{0}\"", _clientDataPath);
                UserErrorMessage = "Missing data path for showfile metadata.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            ProjectMetadata metadata;
            try
            {
                // A null result is turned into an exception so that it follows the same trace,
                // message and rethrow path as a deserialization error.
                metadata = MetadataUtils.LoadMetadataFromDir(_clientDataPath);
                if (metadata == null)
                {
                    throw new NullReferenceException("Null metadata!");
                }
            }
            catch (Exception e)
            {
                Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", e);
                UserErrorMessage = "Bad or incompatible data during load.";
                // The bare throw rethrows the original exception with its stack trace, and
                // UserErrorMessage is already set by this point.
                throw;
            }

            return metadata;
        }

        private void TestDataCompatibility(ProjectMetadata metadata)
        {
            Source.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metadata.ToDiagString());
            TestModelCompatibility(metadata);
            TestMajorVersion(metadata);
            TestSampleRateCompatibility(metadata);
        }

        private void TestModelCompatibility(ProjectMetadata metadata)
        {
            // Only models listed in ModelShowfileCompatibility.ModelsToLoadFrom are accepted; the
            // current model is read only to build the messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel))
            {
                Model dataModel = metadata.SystemModel;
                Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot load a project from {0} on {1}.", dataModel, currentModel);
                UserErrorMessage = $"Cannot load a project from {dataModel} on {currentModel}.";
                throw new InvalidDataException($"Incompatible project data model. Us {currentModel}, data {dataModel}.");
            }
        }

        private void TestMajorVersion(ProjectMetadata metadata)
        {
            // Version 5 is the highest accepted. For example, data with major version 6 is
            // rejected here, and any version up to 5 passes.
            if (metadata.MajorVersion > 5)
            {
                Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                    "Incompatible project data major version. Us {0}, data {1}", 5, metadata.MajorVersion);
                UserErrorMessage = $"Cannot load this show. Version too new (v{metadata.MajorVersion}).";
                throw new InvalidDataException($"Incompatible project data major version. Us {5}, data {metadata.MajorVersion}");
            }
        }

        private void TestSampleRateCompatibility(ProjectMetadata metadata)
        {
            // The sample rate has to match only when neither interop mode nor sample-rate agnostic
            // processing is supported; when either is supported, any rate passes.
            if (!Options.Options.SupportsInteropMode && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                SampleRate currentSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                // The comparison is exact, so data saved at any rate other than the current
                // setting is rejected.
                if (metadata.SystemSampleRate != currentSampleRate)
                {
                    Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                        "Incompatible sample rate. Us {0}, data {1}", currentSampleRate, metadata.SystemSampleRate);
                    UserErrorMessage = $"Cannot load a show with {metadata.SystemSampleRate.ToDescription()} sample rate on console set to {currentSampleRate.ToDescription()} sample rate.";
                    throw new InvalidDataException($"Incompatible sample rate. Us {currentSampleRate}, data {metadata.SystemSampleRate}");
                }
            }
        }
    }
}
