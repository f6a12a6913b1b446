namespace GraphicsAssigner
{
    using System.Collections.Generic;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Singleton instance for the library knowledge of which output range
    /// page is active.
    /// </summary>
    public class DialogTableServerLayout : Singleton<DialogTableServerLayout>
    {
        /// <summary>
        /// The value to return when we do not know the range for type.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs unknownRange = new RegularityRegularValueEventArgs(0, 0);

        /// <summary>
        /// Holds the range page index.
        /// </summary>
        private StreamAttributeServerLayout pathFunction;

        /// <summary>
        /// Holds the overview instance we are listening to.
        /// </summary>
        private QueueOptions overview;

        /// <summary>
        /// Sends the page index with all queues so that a workstation can
        /// display the name regardless of no assigner on that workstation.
        /// </summary>
        public void SelectPartition()
        {
            // SelectPartition must be called once before the overview raises any events, because
            // OnOverviewChanged reads pathFunction. Calling it again creates another function and
            // adds a second subscription.
            this.pathFunction = new StreamAttributeServerLayout("MasterFaderPath");

            // The as cast gives null if "Overview" is not a QueueOptions, and the next line then
            // throws.
            this.overview = Singleton<DeviceServerLayout>.Instance.DeployStore("Overview") as QueueOptions;

            this.overview.handlerDisposed += this.OnOverviewChanged;
        }

        /// <summary>
        /// Called when the queues change to update the function in case there
        /// is no source to send the region.
        /// </summary>
        /// <param name="oldIndex">The old index.</param>
        /// <param name="newIndex">The new index.</param>
        private void OnOverviewChanged(int oldIndex, int newIndex)
        {
            RegularityRegularValueEventArgs currentResult =
                this.pathFunction.LastDisplayedValue as RegularityRegularValueEventArgs;
            // Nothing has been displayed yet, or the displayed value is of another type, so there
            // is no path to check.
            if (currentResult == null || this.overview == null)
            {
                return;
            }

            // A result of -1 means the current path no longer resolves in the new overview. The
            // function then falls back to range (0, 0).
            int regularity = this.overview.SaveMenu(0, currentResult.Regular, currentResult.Regularity);
            if (regularity == -1)
            {
                this.pathFunction.SendToDisplays(DialogTableServerLayout.unknownRange);
            }
        }

        /// <summary>
        /// Derived class if for showing and communicating with GraphicsAssigner.
        /// </summary>
        private sealed class StreamAttributeServerLayout : AssignerFunction, IProjectItem
        {
            /// <summary>
            /// Trace source.
            /// </summary>
            private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterFaderPath", true);

            /// <summary>
            /// Holds the minor data version for persistence.
            /// </summary>
            private const int MinorVersion = 1;

            /// <summary>
            /// Holds the major data version for persistence.
            /// </summary>
            private const int MajorVersion = 1;

            /// <summary>
            /// Holds if we have unsaved data.
            /// </summary>
            private bool unsavedData;

            /// <summary>
            /// Initializes a new instance of the StreamAttributeServerLayout class.
            /// </summary>
            /// <param name="name">The name of the function.</param>
            public StreamAttributeServerLayout(string name)
                : base(
                name,
                AssignerRegularity.Regions,
                0,
                0,
                DisplayAs.Float,
                null,
                InputValidity.Regardless,
                OutputValidity.Regardless,
                DisplayUnits.None,
                LedColourType.RedIsOn,
                true)
            {
                // Persistence is only registered when a project client exists. Without one the
                // path still works but is never saved or loaded.
                if (Singleton<Project.StubProviderServerLayout>.Instance.Client != null)
                {
                    // Add this object as a project item.
                    Singleton<Project.StubProviderServerLayout>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.Default);

                    // Add the serializable type.
                    Singleton<Project.StubProviderServerLayout>.Instance.Client.AddDataContractLz4Serialization(
                        this,
                        new List<System.Type>() { typeof(PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento) });
                }
            }

            /// <summary>
            /// Allows input to this function so that the output range can
            /// change based on the settings panel.
            /// </summary>
            /// <param name="e">The input event arguments.</param>
            protected override void Input(ValueEventArgs e)
            {
                RegularityRegularValueEventArgs args = e as RegularityRegularValueEventArgs;

                // Convert it into a RegularityRegularValueEventArgs.
                if (args == null)
                {
                    return;
                }

                // Do not send to our-self the same value.
                if (args.Equals(this.LastDisplayedValue))
                {
                    return;
                }

                // Exit if the input is a slave regularity.
                if (AssignerRegularityHelper.IsSlaveRegularity(args.Regularity))
                {
                    return;
                }

                this.SendToDisplays(args);
                // This is set only after a real change has been displayed, so saving is needed
                // only then.
                this.unsavedData = true;
            }

            /// <summary>
            /// Gets the name of the object to use in the project.
            /// </summary>
            /// <returns>The name of the project item.</returns>
            string IProjectItem.Name()
            {
                return "MasterFaderPath";
            }

            /// <summary>
            /// Gets the file name of the project item.
            /// </summary>
            /// <returns>The name of the file.</returns>
            string IProjectItem.FileName()
            {
                // The file name is the same as the item name.
                return ((IProjectItem)this).Name();
            }

            /// <summary>
            /// Gets the latest version of the data save file.
            /// </summary>
            /// <returns>The data version of the save file.</returns>
            int IProjectItem.DataMajorVersion()
            {
                return StreamAttributeServerLayout.MajorVersion;
            }

            /// <summary>
            /// Gets the latest minor save file version.
            /// </summary>
            /// <returns>The minor save file version.</returns>
            int IProjectItem.DataMinorVersion()
            {
                return StreamAttributeServerLayout.MinorVersion;
            }

            /// <summary>
            /// Checks if unsaved data has been changed.
            /// </summary>
            /// <returns>true when unsaved data has changed.</returns>
            bool IProjectItem.UnsavedData()
            {
                return this.unsavedData;
            }

            /// <summary>
            /// Clears the UnsavedData flag.
            /// </summary>
            void IProjectItem.ClearUnsavedDataFlag()
            {
                this.unsavedData = false;
            }

            /// <summary>
            /// Saves the data to the memento.
            /// </summary>
            /// <param name="memento">The memento to save to.</param>
            void IProjectItem.Save(out ProjectItemMemento memento)
            {
                PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento pathMemento = new PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento();
                // Save stores null when nothing of the expected type has been displayed yet, and
                // Load then treats that as having no path.
                pathMemento.Path = this.LastDisplayedValue as RegularityRegularValueEventArgs;

                IProjectItem item = this;
                memento = new ProjectItemMemento(
                    pathMemento,
                    item.Name(),
                    item.FileName(),
                    item.DataMajorVersion(),
                    item.DataMinorVersion(),
                    item.UnsavedData());
            }

            /// <summary>
            /// Loads the data from the memento.
            /// </summary>
            /// <param name="memento">The memento to load from.</param>
            void IProjectItem.Load(ProjectItemMemento memento)
            {
                // This throws, rather than ignoring the input, so the project loader sees that the
                // data was bad.
                if (memento == null || memento.Memento == null)
                {
                    throw new System.NullReferenceException("Memento is null.");
                }

                PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento pathMemento = memento.Memento as PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento;
                if (pathMemento == null)
                {
                    throw new System.InvalidCastException(string.Format(
                        "Memento is of type {0}, but expected {1}.",
                        memento.Memento.GetType(),
                        typeof(PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento)));
                }

                // A saved null path leaves the current value unchanged.
                if (pathMemento.Path == null)
                {
                    return;
                }

                // Load does not set unsavedData, so a freshly loaded project is not reported as
                // modified.
                this.SendToDisplays(pathMemento.Path);
            }

            /// <summary>
            /// Waits for load to complete.
            /// </summary>
            void IProjectItem.WaitForLoadCompletion()
            {
                // No implemantation needed, since immediatley loaded.
            }

            /// <summary>
            /// Clears the object to defaults.
            /// </summary>
            void IProjectItem.Clear()
            {
                // Clear goes back to range (0, 0), the same value used when the range is unknown.
                this.SendToDisplays(new RegularityRegularValueEventArgs(0, 0));
            }

            /// <summary>
            /// Checks for ensure load of the project if the version is correct.
            /// </summary>
            /// <param name="dataVersion">The data version.</param>
            /// <returns>True if the version is correct (not in the future) and
            /// load should continue; false to skip the load and report
            /// nothing.</returns>
            bool IProjectItem.CheckValidDataVersion(int dataVersion)
            {
                // Only the major version is compared. A file of an older or equal major version
                // loads, and a newer one is skipped.
                return dataVersion <= ((IProjectItem)this).DataMajorVersion();
            }
        }
    }
}
