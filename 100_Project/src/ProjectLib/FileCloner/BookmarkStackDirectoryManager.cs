/*
 * Reads the project metadata from a source directory, checks that it can be loaded on this system,
 * and publishes it wrapped in an XmlMetadataWrapper. DoTheWork runs the steps in a fixed order:
 * ReadTheMetadata, then TestDataCompatibility, which applies the model, major version and sample
 * rate checks in turn. Each failure path sets UserErrorMessage before it throws, so the text shown
 * to the user matches the traced cause. When any step throws, nothing is added to OutputData or
 * FeedbackData, and callers reading the wrapper from OutputData get nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using NetworkTypes;
using Options;
using Platform.ModelCompatibility;
using Platform.SettingsViewer;
using PRIRORA.Severity;
using UtilsLib;

namespace ProjectLib.FileCloner
{
    /// <summary>
    /// This class reads in the metadata file from disk
    /// </summary>
    class BookmarkStackDirectoryManager : WorkElement
    {
        /// <summary>
        /// Highest metadata major version accepted. Equal or lower versions pass and larger ones
        /// are rejected, so with 5 here a version 5 show loads and a version 6 show fails.
        /// </summary>
        private const int SupportedMajorVersion = 5;
        static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);
        private readonly string srcDirPath;

        public BookmarkStackDirectoryManager(WorkElement parent, string srcDirPath)
            : base(parent, "Read client metadata")
        {
            this.srcDirPath = srcDirPath;
        }

        protected override void DoTheWork()
        {
            // Compatibility is checked before any output is added, so incompatible data never
            // reaches the caller.
            ProjectMetadata metaData = ReadTheMetadata();
            TestDataCompatibility(metaData);
            // The wrapper holds a new ProjectMetadata built from the loaded one, not the loaded
            // instance itself.
            var xmlWrap = new XmlMetadataWrapper
            {
                Metadata = new ProjectMetadata(metaData)
            };
            // The same wrapper object goes to both OutputData and FeedbackData.
            OutputData.Add(xmlWrap);
            FeedbackData.Add(xmlWrap);

            TraceSource.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            TraceSource.TraceEvent(TraceEventType.Information, 0, metaData.ToLogString());
        }

        private ProjectMetadata ReadTheMetadata()
        {
            // A missing directory is reported before any load is attempted, so the caller gets a
            // DirectoryNotFoundException with its own user message rather than whatever the loader
            // would throw.
            if (!Directory.Exists(srcDirPath))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", srcDirPath);
                UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            ProjectMetadata metaData;
            try
            {
                metaData = MetadataUtils.LoadMetadataFromDir(srcDirPath);
                // A null result is turned into an exception so that the catch below traces it and
                // gives the same user message as a deserialization failure.
                if (metaData == null) throw new NullReferenceException("Null metadata!");
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", e);
                UserErrorMessage = "Bad or incompatible data during load.";
                // The bare throw rethrows the original exception with its type and stack trace
                // kept.
                throw;
            }
            return metaData;
        }

        private void TestDataCompatibility(ProjectMetadata metaData)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metaData.ToDiagString());
            CheckModel(metaData);
            CheckMajorVersion(metaData);
            CheckSampleRate(metaData);
        }

        private void CheckModel(ProjectMetadata metaData)
        {
            // The test is a membership check against the models allowed to load from. The current
            // system model is read only for the trace and the messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metaData.SystemModel))
            {
                Model source = metaData.SystemModel;
                Model our = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Cannot load a show from {0} on {1}.", source, our);
                UserErrorMessage = string.Format("Cannot load a showfile from {0} on {1}.", source, our);
                throw new InvalidDataException(string.Format("Incompatible showfile data model. Us {0}, data {1}.", our, source));
            }
        }

        private void CheckMajorVersion(ProjectMetadata metaData)
        {
            if (metaData.MajorVersion > SupportedMajorVersion)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", SupportedMajorVersion, metaData.MajorVersion);
                UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", metaData.MajorVersion);
                throw new InvalidDataException(string.Format("Incompatible project data major version. Us {0}, data {1}", SupportedMajorVersion, metaData.MajorVersion));
            }
        }

        private void CheckSampleRate(ProjectMetadata metaData)
        {
            // The sample rates must match exactly unless interop mode or sample-rate-agnostic
            // processing is supported. Either option skips the check entirely.
            if (!Options.Options.SupportsInteropMode && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                SampleRate ours = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                if (metaData.SystemSampleRate != ours)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}", ours, metaData.SystemSampleRate);
                    UserErrorMessage = string.Format("Cannot load a show with {0} sample rate on console set to {1} sample rate.", metaData.SystemSampleRate.ToDescription(), ours.ToDescription());
                    throw new InvalidDataException(string.Format("Incompatible sample rate. Us {0}, data {1}", ours, metaData.SystemSampleRate));
                }
            }
        }
    }
}
