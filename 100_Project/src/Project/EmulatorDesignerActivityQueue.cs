namespace Project
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.RalneRen.Platform.ModelCompatibility;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The read metadata work element.
    /// </summary>
    internal class EmulatorDesignerActivityQueue : WorkElement
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);

        /// <summary>
        /// The dir to load from.
        /// </summary>
        private readonly string dirToLoadFrom;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmulatorDesignerActivityQueue"/> class. 
        /// Make a work element that will read metadata from the given directory.
        /// </summary>
        /// <param name="parentForErrorAndInfo">
        /// </param>
        /// <param name="directory">
        /// The directory.
        /// </param>
        public EmulatorDesignerActivityQueue(WorkElement parentForErrorAndInfo, string directory)
            : base(parentForErrorAndInfo, "Read client metadata")
        {
            // The directory is only checked when the work runs, not here.
            this.dirToLoadFrom = directory;
        }

        /// <inheritdoc />
        protected override void DoTheWork()
        {
            // Read the metadata from the given dir
            ProjectMetadata pd = this.ReadTheMetadata();
            // Compatibility is checked before anything goes to the output, so output is only
            // written for data that passes every check.
            this.TestDataCompatibility(pd);

            // Save the metadata to this WorkElement's output.
            XmlMetadataWrapper xmd = new XmlMetadataWrapper { Metadata = new ProjectMetadata(pd) };
            // A copy of the metadata is stored, so later changes to pd don't reach consumers.
            this.OutputData.Add(xmd);

            // Also put the metadata in the feedback data, it's hard to get to the output of a work element that doesn't exit.
            this.FeedbackData.Add(xmd);

            // And log it
            EmulatorDesignerActivityQueue.traceSource.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            // The full metadata is logged only after all checks have passed.
            EmulatorDesignerActivityQueue.traceSource.TraceEvent(TraceEventType.Information, 0, pd.ToLogString());
        }

        /// <summary>
        /// Read the project metadata.
        /// </summary>
        /// <returns>
        /// </returns>
        private ProjectMetadata ReadTheMetadata()
        {
            // UserErrorMessage is set before each throw so the user sees a readable reason instead
            // of the exception text.
            if (!Directory.Exists(this.dirToLoadFrom))
            {
                EmulatorDesignerActivityQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", this.dirToLoadFrom);
                this.UserErrorMessage = "Cannot find the metadata for this show.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            // This might throw exceptions
            ProjectMetadata pd;
            try
            {
                // A null result is turned into an exception so that it takes the same logging and
                // user message path as a deserialization failure.
                pd = MetadataUtils.LoadMetadataFromDir(this.dirToLoadFrom);
                if (pd == null)
                {
                    throw new NullReferenceException("Null metadata!");
                }
            }
            catch (Exception e)
            {
                EmulatorDesignerActivityQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", e);
                this.UserErrorMessage = "Bad or incompatible data during load.";
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }

            return pd;
        }

        /// <summary>
        /// Test if the project data can be loaded, the settings are compatible etc.
        /// </summary>
        /// <param name="md">
        /// The project metadata.
        /// </param>
        private void TestDataCompatibility(ProjectMetadata md)
        {
            // Tracing at verbose level here means the diagnostic string is only seen when verbose
            // tracing is on.
            EmulatorDesignerActivityQueue.traceSource.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", md.ToDiagString());

            // Checks run in this order and stop at the first failure, so only one user message is
            // reported.
            this.TestModelCompatibility(md);
            this.TestProjectVersion(md);
            this.TestSampleRate(md);
        }

        /// <summary>
        /// Test if the data was made on a model that we can load from.
        /// </summary>
        /// <param name="md">
        /// The project metadata.
        /// </param>
        private void TestModelCompatibility(ProjectMetadata md)
        {
            // The model check looks at the source model against the allowed set only; the current
            // model is read just for the messages.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(md.SystemModel))
            {
                Model sourceModel = md.SystemModel;
                Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                EmulatorDesignerActivityQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot load a show from {0} on {1}.", sourceModel, currentModel);
                this.UserErrorMessage = $"Cannot load a showfile from {sourceModel} on {currentModel}.";
                throw new InvalidDataException($"Incompatible showfile data model. Us {currentModel}, data {sourceModel}.");
            }
        }

        /// <summary>
        /// Test the project version.
        /// </summary>
        /// <param name="md">
        /// The project Metadata.
        /// </param>
        private void TestProjectVersion(ProjectMetadata md)
        {
            // Allow too old data for now
            if (md.MajorVersion > 5)
            {
                // Only a newer major version is rejected; any version of 5 or lower passes this
                // check.
                EmulatorDesignerActivityQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", 5, md.MajorVersion);
                this.UserErrorMessage = $"Cannot load this show. Version too new (v{md.MajorVersion}).";
                throw new InvalidDataException($"Incompatible project data major version. Us {5}, data {md.MajorVersion}");
            }
        }

        /// <summary>
        /// Test the project sample rage.
        /// </summary>
        /// <param name="md">
        /// The meta data obtain.
        /// </param>
        private void TestSampleRate(ProjectMetadata md)
        {
            // Test for compatible sample rate.
            if (!Options.Options.SupportsInteropMode && !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
            {
                // The expected rate is the console's current setting at load time, whatever the
                // variable name suggests.
                SampleRate d48KHz = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
                // The sample rates must match exactly, and this is only checked when neither
                // interop mode nor rate-agnostic processing is available.
                if (md.SystemSampleRate != d48KHz)
                {
                    EmulatorDesignerActivityQueue.traceSource.TraceEvent(TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}", d48KHz, md.SystemSampleRate);
                    this.UserErrorMessage = $"Cannot load a show with {md.SystemSampleRate.ToDescription()} sample rate on console set to {d48KHz.ToDescription()} sample rate.";
                    throw new InvalidDataException($"Incompatible sample rate. Us {d48KHz}, data {md.SystemSampleRate}");
                }
            }
        }
    }
}
