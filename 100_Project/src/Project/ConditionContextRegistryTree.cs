/*
 * Reads showfile metadata from a data directory, checks that this console can load it, and
 * publishes it. UncheckReference first deserializes the metadata through ReplaceProject, then runs
 * the TestOutline checks. Only when no check throws does it add a SolutionFactoryRegistryTree
 * built from the metadata to OutputData and FeedbackData. Each failure path sets UserErrorMessage
 * before it throws, so the caller receives both a user-facing text and an exception.
 */
using System;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;

namespace Project
{
    class ConditionContextRegistryTree : MenuItemQueueRegistryTree
    {
        private static readonly SeverityTraceSource SystemEventTrace = new SeverityTraceSource("ReadMetadataWorkElement", System.Diagnostics.SourceLevels.Warning, true, false);

        /// <summary>
        /// Data directory path for the desired showfile
        /// </summary>
        readonly string projectDataPath;

        /// <summary>
        ///  ctor
        /// </summary>
        /// <param name="urlList">this WEs parent</param>
        /// <param name="cancelInitialized">Data path for the desired load show</param>
        public ConditionContextRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized)
            : base(urlList, "Read client metadata")
        {
            projectDataPath = cancelInitialized;
        }

        /// <summary>
        /// the real deal...
        /// </summary>
        protected override void UncheckReference()
        {
            var projectMetadata = ReplaceProject();
            TestOutline(projectMetadata);
            // The token is built from the metadata that passed every check, so failed metadata
            // never reaches OutputData.
            var projectLoadToken = new SolutionFactoryRegistryTree { Metadata = new ProjectMetadata(projectMetadata) };
            OutputData.Add(projectLoadToken);
            // The same token goes into both lists, so readers of either one see the loaded
            // metadata.
            FeedbackData.Add(projectLoadToken);
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Showfile metadata:");
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, projectMetadata.ToLogString());
        }

        private ProjectMetadata ReplaceProject()
        {
            // The directory is checked before deserializing, so a missing path produces its own
            // message and a DirectoryNotFoundException.
            if (!Directory.Exists(projectDataPath))
            {
                SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot find directory \"{0}\"", projectDataPath);
                UserErrorMessage = "Missing data path for showfile metadata.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }
            ProjectMetadata projectMetadataResult;
            try
            {
                projectMetadataResult = StoreRegistryTree.ConnectWindow(projectDataPath);
                // A null result is thrown inside the try block, so it also passes through the
                // catch below: it is logged and given the same user message as a deserialization
                // failure.
                if (projectMetadataResult == null)
                    throw new NullReferenceException("Null metadata!");
            }
            catch (Exception ex)
            {
                SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", ex);
                UserErrorMessage = "Bad or incompatible data during load.";
                // A bare throw rethrows the original exception and keeps its stack trace.
                throw;
            }
            return projectMetadataResult;
        }

        private void TestOutline(ProjectMetadata projectMetadata)
        {
            SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "TestDataCompatibility: got metadata {0}", projectMetadata.ToDiagString());

            // The checks run in the order model, major version, sample rate. The first one that
            // fails supplies the user message and the exception, and the later checks do not run.
            EnableOptions(projectMetadata);
            ExitClient(projectMetadata);
            BatchBuildRegistry(projectMetadata);
        }

        private void EnableOptions(ProjectMetadata projectMetadata)
        {
            // Only membership in ModelsToLoadFrom decides this check. The current system model is
            // read only to build the messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(projectMetadata.SystemModel))
            {
                var dataModel = projectMetadata.SystemModel;
                var systemModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

                SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot load a project from {0} on {1}.", dataModel, systemModel);

                UserErrorMessage = string.Format("Cannot load a project from {0} on {1}.", dataModel, systemModel);
                throw new InvalidDataException(string.Format("Incompatible project data model. Us {0}, data {1}.", systemModel, dataModel));
            }
        }

        private void ExitClient(ProjectMetadata projectMetadata)
        {
            // For example, MajorVersion 5 or lower passes and 6 fails. Older versions are not
            // rejected here.
            if (projectMetadata.MajorVersion > 5)
            {
                SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", 5, projectMetadata.MajorVersion);

                UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", projectMetadata.MajorVersion);
                throw new InvalidDataException(string.Format("Incompatible project data major version. Us {0}, data {1}", 5, projectMetadata.MajorVersion));
            }
        }

        private void BatchBuildRegistry(ProjectMetadata projectMetadata)
        {
            // The sample rate is compared only on broadcast-family systems, and any difference
            // between the console rate and the saved rate rejects the show.
            if (Options.Options.IsBroadcastFamily)
            {
                var sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                if (projectMetadata.SystemSampleRate != sampleRate)
                {
                    SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}", sampleRate, projectMetadata.SystemSampleRate);

                    // The user message passes both rates through
                    // Utils.PackageSiteStubLoader.ConnectWindow, while the exception text below
                    // uses the raw values.
                    UserErrorMessage = string.Format("Cannot load a show with {0} sample rate on console set to {1} sample rate.", Utils.PackageSiteStubLoader.ConnectWindow(projectMetadata.SystemSampleRate), Utils.PackageSiteStubLoader.ConnectWindow(sampleRate));
                    throw new InvalidDataException(string.Format("Incompatible sample rate. Us {0}, data {1}", sampleRate, projectMetadata.SystemSampleRate));
                }
            }
        }
    }
}
