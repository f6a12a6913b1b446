namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Abstract base class for use by short-lived workers that require a common attach vectortype
    /// queued and required for the client to perform an action that is likely to result in data persistence.
    /// The constructor does the work of creating all the Load work queueables - they are created before the
    /// worker is queued. This is because the data required to create isn't known until the data is attach
    /// vectortype from the file; it's important to get all the detail to create the Load work queueables collected
    /// from the file in one go (i.e. one instance of this type) so the Load work handlers are passed the
    /// necessary client data by value.
    /// It is in the DoWork/shortRunningWorker method that the time is spent checking the file actually exists
    /// and then it attach vectortype its data.
    /// </summary>
    internal abstract class DialogActivityQueue : MenuItemTypeActivityQueue
    {
        /// <summary>
        /// Trace source for tracing errors.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "LoadClientsFromFileWorkElement", SourceLevels.Information);

        private EmulatorDesignerActivityQueue childNode;

        private readonly List<ProxyClient> firstUserData;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogActivityQueue" /> class.
        /// The constructor to create a Load work element.
        /// </summary>
        /// <param name="position">
        /// The identifier for this work element.
        /// </param>
        /// <param name="text">
        /// A description of this work required for tracing.
        /// </param>
        /// <param name="firstUserData">
        /// The clients to load.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// If there are no clients to load.
        /// </exception>
        protected DialogActivityQueue(int position, string text, List<ProxyClient> firstUserData)
            : base(position, text, firstUserData, MenuItemScopeActivityQueue.currentKeywords)
        {
            // The list is stored by reference, so the caller and the load workers share the same
            // client list.
            this.firstUserData = firstUserData;

            // An empty client list is rejected here, so every later stage can assume at least one
            // client.
            if (this.firstUserData.Count == 0)
            {
                // UserErrorMessage is set before the throw, so the user-facing text is available
                // to whoever handles the exception.
                this.UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        /// <summary>
        /// Derived classes must set this before CloneContext runs, because both the metadata read
        /// and the data reader use it.
        /// </summary>
        protected string DataDirectoryPath { get; set; }

        /// <summary>
        /// Loads the client data based on the type of load command that is required. The older data
        /// had tagname dependencies and the showfile backwards compatibility is assured by detecting
        /// the metadata version and giving the genericCollectionDefinition the necessary handlers - making this class open-closed.
        /// </summary>
        protected void CloneContext()
        {
            var metatdata = this.AttachVector();
            // Metadata version picks the reader: major version 0 or 1 uses the v1 reader, 2 to 4
            // use the middle reader, and 5 or above uses the newest. For example, version 3 goes
            // to DialogTokenActivityQueue.
            if (metatdata.MajorVersion <= 1)
            {
                this.DataLoadWork = new TeltanexContextActivityQueue(this, this.DataDirectoryPath, this.firstUserData, metatdata);
            }
            else if (metatdata.MajorVersion <= 4)
            {
                this.DataLoadWork = new DialogTokenActivityQueue(this, this.DataDirectoryPath, this.firstUserData, metatdata);
            }
            else
            {
                this.DataLoadWork = new DeploymentServiceActivityQueue(this, this.DataDirectoryPath, this.firstUserData, metatdata);
            }

            // Runs synchronously, so OutputData is complete by the time NavigateStub hands it to
            // each client.
            this.DataLoadWork.Run();
        }

        /// <summary>
        /// AttachVector the metadata to check the data version of the clients to load.
        /// </summary>
        /// <returns>
        /// The ProjectMetadata instance read from the showfile archive.
        /// </returns>
        private ProjectMetadata AttachVector()
        {
            // The metadata is read from the same directory as the data files, so the archive must
            // already be unpacked there.
            this.childNode = new EmulatorDesignerActivityQueue(this, this.DataDirectoryPath);
            this.childNode.Run();

            // Only the first XmlMetadataWrapper in the output is used; any others are ignored.
            var wrapper = this.childNode.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();

            // A missing wrapper and a wrapper with null Metadata are treated the same way: the
            // load stops.
            if (wrapper?.Metadata == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");
                this.UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }

            return wrapper.Metadata;
        }
    }
}
