/*
 * Reads and checks project metadata from a data directory. DoTheWork loads the metadata, then
 * checks the model, the major version and the sample rate, in that order. It wraps a
 * ProjectMetadata built from the result in an XmlMetadataWrapper, adds it to both output and
 * feedback, and logs it. Every failure logs an error, sets UserErrorMessage to a user-facing text
 * and throws, so the work stops at the first failing step.
 */
using System;
using System.IO;
using PRIRORA.RalneRen.Platform.ModelCompatibility;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class LineProviderOutlineAttribute : WorkElement
    {
        private readonly string dataDirectory;

        public LineProviderOutlineAttribute( WorkElement parent, string dataPath )
            : base( parent, "Read client metadata" )
        {
            dataDirectory = dataPath;
        }

        private static readonly SeverityTraceSource log = new SeverityTraceSource( "ReadMetadataWorkElement", System.Diagnostics.SourceLevels.Information );

        protected override void DoTheWork()
        {
            ProjectMetadata metadataPath = LoadMetadata();
            TestDataCompatibility( metadataPath );

            XmlMetadataWrapper data = new XmlMetadataWrapper
            {
                Metadata = new ProjectMetadata( metadataPath )
            };

            OutputData.Add( data );
            FeedbackData.Add( data );
            log.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "Showfile metadata:" );
            log.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, metadataPath.ToLogString() );
        }

        private ProjectMetadata LoadMetadata()
        {
            // Checked before loading, so a missing directory gets its own message instead of the
            // deserialization one.
            if (Directory.Exists(dataDirectory) == false)
            {
                log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot find directory \"{0}\"", new object[] { dataDirectory });
                UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            ProjectMetadata metadataPath;
            try
            {
                metadataPath = MetadataUtils.LoadMetadataFromDir(dataDirectory);
                // A null result is turned into an exception so it takes the same catch path, with
                // the same log line and "Bad or incompatible data" message, as a deserialization
                // failure.
                if (metadataPath == null)
                {
                    throw new NullReferenceException("Null metadata!");
                }
            }
            catch (Exception e)
            {
                log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", new object[] { e });
                UserErrorMessage = "Bad or incompatible data during load.";
                // Also catches the NullReferenceException thrown just above; the bare throw keeps
                // the original exception and stack trace.
                throw;
            }

            return metadataPath;
        }

        private void TestDataCompatibility( ProjectMetadata metadata )
        {
            log.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metadata.ToDiagString() );
            CheckModel(metadata);
            CheckMajorVersion(metadata);
            CheckSampleRate(metadata);
        }

        private void CheckModel(ProjectMetadata metadata)
        {
            // Only models listed in ModelsToLoadFrom are accepted. The current model is read only
            // to build the log and error messages.
            if (ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel) == false)
            {
                Model dataModel = metadata.SystemModel;
                Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot load a show from {0} on {1}.", new object[] { dataModel, currentModel });
                UserErrorMessage = string.Format("Cannot load a showfile from {0} on {1}.", dataModel, currentModel);
                throw new InvalidDataException(string.Format("Incompatible showfile data model. Us {0}, data {1}.", currentModel, dataModel));
            }
        }

        private void CheckMajorVersion(ProjectMetadata metadata)
        {
            // Versions up to and including 5 pass. For example, data at version 6 fails with
            // "Version too new (v6)".
            if (metadata.MajorVersion > 5)
            {
                log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", new object[] { 5, metadata.MajorVersion });
                UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", metadata.MajorVersion);
                throw new InvalidDataException(string.Format("Incompatible project data major version. Us {0}, data {1}", 5, metadata.MajorVersion));
            }
        }

        private void CheckSampleRate(ProjectMetadata metadata)
        {
            // The rates must match exactly only when neither interop mode nor sample-rate-agnostic
            // processing is supported; if either option is set, data at any sample rate is
            // accepted.
            if (Options.Options.SupportsInteropMode == false && Options.Options.HasSampleRateAgnosticProcessingCapabilities == false)
            {
                SampleRate consoleSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                if (metadata.SystemSampleRate != consoleSampleRate)
                {
                    log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}", new object[] { consoleSampleRate, metadata.SystemSampleRate });
                    UserErrorMessage = string.Format("Cannot load a show with {0} sample rate on console set to {1} sample rate.", metadata.SystemSampleRate.ToDescription(), consoleSampleRate.ToDescription());
                    throw new InvalidDataException(string.Format("Incompatible sample rate. Us {0}, data {1}", consoleSampleRate, metadata.SystemSampleRate));
                }
            }
        }
    }
}
