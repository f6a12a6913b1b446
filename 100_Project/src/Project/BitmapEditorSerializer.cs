using System;
using System.IO;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ModelCompatibility;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class BitmapEditorSerializer : WorkElement
    {
        /// <summary>
        /// The name of the directory to load from.
        /// </summary>
        private readonly string containerDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The parent work element.
        /// </param>
        /// <param name="cancelAvailable">
        /// The directory to read the metadata from.
        /// </param>
        public BitmapEditorSerializer(WorkElement parentUri, string cancelAvailable)
            : base(parentUri, "Read client metadata")
        {
            this.containerDisposed = cancelAvailable;
        }

        /// <summary>
        /// The source to log to.
        /// </summary>
        private static readonly SeverityTraceSource cancelAvailable =
            new SeverityTraceSource("ReadMetadataWorkElement", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Do the work.
        /// </summary>
        protected override void DoTheWork()
        {
            //// Read the systemdata file.
            var processSourceProperties = PublishAssembly();

            //// Test if we can load the metadata.
            SplitStub(processSourceProperties);

            //// We can.
            var xmlMetadataWrapper = new XmlMetadataWrapper { Metadata = new ProjectMetadata(processSourceProperties) };
            // The same wrapper instance goes to both the output and the feedback lists, so a
            // change made through one is seen through the other.
            this.OutputData.Add(xmlMetadataWrapper);
            this.FeedbackData.Add(xmlMetadataWrapper);

            cancelAvailable.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "Showfile metadata:");
            cancelAvailable.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                processSourceProperties.ToLogString());
        }

        /// <summary>
        /// Reads the metadata from the show directory.
        /// </summary>
        /// <returns>The metadata.</returns>
        /// <exception cref="DirectoryNotFoundException">Thrown if the directory doesn't exist.</exception>
        /// <exception cref="Exception">Thrown on errors from metadata.</exception>
        private ProjectMetadata PublishAssembly()
        {
            //// Check we exist.
            if (!Directory.Exists(this.containerDisposed))
            {
                cancelAvailable.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    @"Cannot find directory ""{0}""", this.containerDisposed);

                // UserErrorMessage is set before the throw so that the caller can show it to the
                // user when the exception propagates.
                this.UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            ProjectMetadata metadata;

            //// Read the metadata.
            try
            {
                // A null result is turned into an exception so that it takes the same catch path
                // as a failed load, which logs it and sets the user message.
                metadata = MetadataUtils.LoadMetadataFromDir(this.containerDisposed);
                if (metadata == null)
                {
                    throw new NullReferenceException("Null metadata!");
                }
            }
            catch (Exception e)
            {
                cancelAvailable.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 0,
                    "ReadTheMetadata deserialization failed with {0}",
                    e);
                this.UserErrorMessage = "Bad or incompatible data during load.";
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }

            return metadata;
        }

        /// <summary>
        /// Tests that the metadata can be loaded on this system.
        /// </summary>
        /// <param name="metaData">The meta data.</param>
        private void SplitStub(ProjectMetadata metaData)
        {
            cancelAvailable.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                0,
                "TestDataCompatibility: got metadata {0}",
                metaData.ToDiagString());

            //// Check model.
            this.BuildView(metaData);

            //// Build number.
            this.ListProcess(metaData);

            //// Sample rate. This is annoyingly dependent on a huge range of settings and hacks at this point.
            this.DeleteForm(metaData);
        }

        /// <summary>
        /// Checks that the data model can be loaded on this system.
        /// </summary>
        /// <param name="projMeta">The proj meta.</param>
        private void BuildView(ProjectMetadata projMeta)
        {
            //// If the data model isn't one we can load from...
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(projMeta.SystemModel))
            {
                var versystemModel = projMeta.SystemModel;
                // The current model is read only on the failure path, and only for the messages.
                var current = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

                cancelAvailable.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "Cannot load a show from {0} on {1}.",
                    versystemModel,
                    current);

                //// Set the error message.
                this.UserErrorMessage = string.Format(
                    "Cannot load a showfile from {0} on {1}.",
                    versystemModel,
                    current);
                throw new InvalidDataException(
                    string.Format("Incompatible showfile data model. Us {0}, data {1}.", current, versystemModel));
            }
        }

        /// <summary>
        /// Checks that the data version isn't newer than ours.
        /// </summary>
        /// <param name="projMeta">The proj meta.</param>
        private void ListProcess(ProjectMetadata projMeta)
        {
            //// If version is newer
            if (projMeta.MajorVersion > 5)
            {
                cancelAvailable.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "Incompatible project data major version. Us {0}, data {1}",
                    5,
                    projMeta.MajorVersion);

                //// Set the error message.
                this.UserErrorMessage = string.Format(
                    "Cannot load this show. Version too new (v{0}).", projMeta.MajorVersion);

                throw new InvalidDataException(
                    string.Format(
                        "Incompatible project data major version. Us {0}, data {1}",
                        5,
                        projMeta.MajorVersion));
            }
        }

        /// <summary>
        /// Checks that the sample rate matches the console's.
        /// </summary>
        /// <param name="projMeta">The proj meta.</param>
        private void DeleteForm(ProjectMetadata projMeta)
        {
            // The sample rate is compared only when neither option is set. When either one is
            // true, any rate loads.
            if (!Options.Options.SupportsInteropMode && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                //// If sample rates don't match
                var sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                // The rates must match exactly. No conversion is attempted.
                if (projMeta.SystemSampleRate != sampleRate)
                {
                    cancelAvailable.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "Incompatible sample rate. Us {0}, data {1}",
                        sampleRate,
                        projMeta.SystemSampleRate);

                    //// Set the error message.
                    this.UserErrorMessage =
                        string.Format(
                            "Cannot load a show with {0} sample rate on console set to {1} sample rate.",
                            projMeta.SystemSampleRate.ToDescription(),
                            sampleRate.ToDescription());

                    //// We can't load it.
                    throw new InvalidDataException(
                        string.Format(
                            "Incompatible sample rate. Us {0}, data {1}", sampleRate, projMeta.SystemSampleRate));
                }
            }
        }
    }
}
