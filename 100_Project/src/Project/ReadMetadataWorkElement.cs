/*
 * Loads project metadata from a directory, rejects it if its model, major version or sample rate
 * do not fit this console, and otherwise publishes it wrapped in an XmlMetadataWrapper to both
 * output and feedback. Each failure logs its cause to the trace source, sets UserErrorMessage for
 * display, and throws. The checks run in a fixed order with the model first, so the first failing
 * check decides the message the user sees.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ModelCompatibility;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    internal class ReadMetadataWorkElement : WorkElement
    {
        /// <summary>
        /// Highest major version accepted, and older versions pass; for example, data version 5
        /// loads and 6 is rejected.
        /// </summary>
        private const int ProjectFileVersion = 5;

        private readonly string metadataDir;

        public ReadMetadataWorkElement(WorkElement parent, string directory) 
            : base(parent, "Read client metadata")
        {
            metadataDir = directory;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);

        protected override void DoTheWork()
        {
            // Reading and all checks finish before anything is added, so a rejected project leaves
            // OutputData and FeedbackData untouched by this element.
            var projectMetadata = ReadTheMetadata();

            TestDataCompatibility(projectMetadata);

            // The wrapper holds a new ProjectMetadata built from the loaded one.
            var metadataPackage = new XmlMetadataWrapper { Metadata = new ProjectMetadata(projectMetadata) };
            OutputData.Add(metadataPackage);
            FeedbackData.Add(metadataPackage);

            traceSource.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            traceSource.TraceEvent(TraceEventType.Information, 0, projectMetadata.ToLogString());
        }

        private ProjectMetadata ReadTheMetadata()
        {
            if (!Directory.Exists(metadataDir))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", metadataDir);
                UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            ProjectMetadata result;
            try
            {
                result = MetadataUtils.LoadMetadataFromDir(metadataDir);
                // A null load result becomes an exception so that it goes through the same
                // logging, message and rethrow as a deserialization failure.
                if (result == null)
                {
                    throw new NullReferenceException("Null metadata!");
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", ex);
                UserErrorMessage = "Bad or incompatible data during load.";
                // throw; rethrows the original exception with its stack trace, including the
                // NullReferenceException raised just above.
                throw;
            }

            return result;
        }

        private void TestDataCompatibility(ProjectMetadata metadata)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metadata.ToDiagString());
            TestModelCompatibility(metadata);
            TestVersionCompatibility(metadata);
            TestSampleRateCompatibility(metadata);
        }

        private void TestModelCompatibility(ProjectMetadata metadata)
        {
            // The data's model must be in the list of models this console can load from, and the
            // current model is read only to build the messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel))
            {
                Model dataModel = metadata.SystemModel;
                Model usModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot load a show from {0} on {1}.", dataModel, usModel);
                UserErrorMessage = string.Format("Cannot load a showfile from {0} on {1}.", dataModel, usModel);
                throw new InvalidDataException(string.Format("Incompatible showfile data model. Us {0}, data {1}.", usModel, dataModel));
            }
        }

        private void TestVersionCompatibility(ProjectMetadata metadata)
        {
            if (metadata.MajorVersion > ProjectFileVersion)
            {
                 traceSource.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}",
                    ProjectFileVersion, metadata.MajorVersion);
                UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", metadata.MajorVersion);
                throw new InvalidDataException(string.Format("Incompatible project data major version. Us {0}, data {1}",
                    ProjectFileVersion, metadata.MajorVersion));
            }
        }

        private void TestSampleRateCompatibility(ProjectMetadata metadata)
        {
            // The sample rate check is skipped when interop mode or sample-rate agnostic
            // processing is supported; only when neither is supported must the rates match
            // exactly.
            if (!Options.Options.SupportsInteropMode
                && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                var currentSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                // Any difference fails, whether the data's rate is higher or lower than the
                // console's.
                if (metadata.SystemSampleRate != currentSampleRate)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}",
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
