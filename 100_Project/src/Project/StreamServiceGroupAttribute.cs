/*
 * Reads project metadata from a directory and checks that this system can load it. DoTheWork reads
 * the metadata, then checks the model, the major version and the sample rate in that order. It
 * then places one XmlMetadataWrapper in both OutputData and FeedbackData, and
 * ContextEditorGroupAttribute takes the first wrapper from OutputData. Every failure logs, sets
 * UserErrorMessage to user-facing text and throws, so rejected data produces no output.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.ProjectLib;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace Project
{
    internal class StreamServiceGroupAttribute : WorkElement
    {
        private readonly string dataPath;

        public StreamServiceGroupAttribute(WorkElement parent, string path): base(parent, "Read client metadata")
        {
            dataPath = path;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);

        protected override void DoTheWork()
        {
            ProjectMetadata metadata = ReadTheMetadata();
            TestDataCompatibility(metadata);
            // The wrapper holds a ProjectMetadata built from the loaded one by its constructor.
            // The same wrapper object is added to both output and feedback.
            XmlMetadataWrapper wrapper = new XmlMetadataWrapper { Metadata = new ProjectMetadata(metadata) };
            OutputData.Add(wrapper);
            FeedbackData.Add(wrapper);
            Log.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            Log.TraceEvent(TraceEventType.Information, 0, metadata.ToLogString());
        }

        /// <summary>
        /// A missing directory throws DirectoryNotFoundException before any load is tried.
        /// </summary>
        private ProjectMetadata ReadTheMetadata()
        {
            if (!System.IO.Directory.Exists(dataPath))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", dataPath);
                UserErrorMessage = "Cannot find the metadata for this show.";
                throw new System.IO.DirectoryNotFoundException("No directory for client load data.");
            }
            ProjectMetadata metadata;
            // A null result is thrown inside the try, so it is logged and gets the same user
            // message as a deserialization failure.
            try
            {
                metadata = MetadataUtils.LoadMetadataFromDir(dataPath);
                if (metadata == null)
                {
                    throw new NullReferenceException("Null metadata!");
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", ex);
                UserErrorMessage = "Bad or incompatible data during load.";
                // The bare throw rethrows the original exception with its stack trace.
                throw;
            }
            return metadata;
        }

        private void TestDataCompatibility(ProjectMetadata metadata)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metadata.ToDiagString());
            CheckModelCompatibility(metadata);
            CheckMajorVersion(metadata);
            CheckSampleRate(metadata);
        }

        /// <summary>
        /// The check passes only when the data's SystemModel is in ModelsToLoadFrom. The current
        /// model is read just to build the messages.
        /// </summary>
        private void CheckModelCompatibility(ProjectMetadata metadata)
        {
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel))
            {
                Model dataModel = metadata.SystemModel;
                Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                Log.TraceEvent(TraceEventType.Error, 0, "Cannot load a show from {0} on {1}.", dataModel, currentModel);
                UserErrorMessage = string.Format("Cannot load a showfile from {0} on {1}.", dataModel, currentModel);
                throw new System.IO.InvalidDataException(string.Format("Incompatible showfile data model. Us {0}, data {1}.", currentModel, dataModel));
            }
        }

        /// <summary>
        /// Major versions up to 5 pass, and there is no lower bound here. Version 6 or above fails;
        /// for example, 6 gives the user "Version too new (v6)".
        /// </summary>
        private void CheckMajorVersion(ProjectMetadata metadata)
        {
            if (metadata.MajorVersion > 5)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", 5, metadata.MajorVersion);
                UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", metadata.MajorVersion);
                throw new System.IO.InvalidDataException(string.Format("Incompatible project data major version. Us {0}, data {1}", 5, metadata.MajorVersion));
            }
        }

        /// <summary>
        /// The rate check is skipped if interop mode or sample-rate-agnostic processing is
        /// supported. Otherwise the data's SystemSampleRate must equal the current rate exactly.
        /// </summary>
        private void CheckSampleRate(ProjectMetadata metadata)
        {
            if (!Options.Options.SupportsInteropMode && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                SampleRate currentRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                if (metadata.SystemSampleRate != currentRate)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}", currentRate, metadata.SystemSampleRate);
                    UserErrorMessage = string.Format("Cannot load a show with {0} sample rate on console set to {1} sample rate.", metadata.SystemSampleRate.ToDescription(), currentRate.ToDescription());
                    throw new System.IO.InvalidDataException(string.Format("Incompatible sample rate. Us {0}, data {1}", currentRate, metadata.SystemSampleRate));
                }
            }
        }
    }
}
