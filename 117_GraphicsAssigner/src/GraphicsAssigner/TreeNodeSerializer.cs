namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Project;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Holds the focus fader path and keeps it valid against the overview list.
    /// </summary>
    public class TreeNodeSerializer : Singleton<TreeNodeSerializer>
    {
        /// <summary>
        /// The overview list.
        /// </summary>
        private TextFileList overviewList;

        /// <summary>
        /// Assigner function that stores the current focus fader path.
        /// </summary>
        private FocusFaderPathFunction focusFaderPath;

        /// <summary>
        /// The value sent when no path is set.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs noPath = new RegularityRegularValueEventArgs(AssignerRegularity.Indeterminate, 0);

        /// <summary>
        /// Creates the focus fader path function and watches the overview list.
        /// </summary>
        public void GenerateNode()
        {
            // The name must match the one StoreStream assigns its path control to, so that it can
            // find this function.
            focusFaderPath = new FocusFaderPathFunction("FocusFaderPath");
            overviewList =
                Singleton<ActivatorLoader>.Instance.FreeEmulator("Overview") as TextFileList;
            // There is no null check here, so if the "Overview" lookup fails or is not a
            // TextFileList, this line throws.
            overviewList.previousUserData += ValidatePath;
        }

        /// <summary>
        /// Clears the focus fader path when it is no longer in the overview list.
        /// </summary>
        /// <param name="first">The first value of the change.</param>
        /// <param name="second">The second value of the change.</param>
        private void ValidatePath(int first, int second)
        {
            // This is null before any path has been displayed. In that case there is nothing to
            // validate.
            var path = focusFaderPath.LastDisplayedValue as RegularityRegularValueEventArgs;
            if (path == null || overviewList == null)
            {
                return;
            }

            // A result of -1 means the overview list no longer holds this regularity and regular.
            // Any other result keeps the current path.
            var result = overviewList.ShowDockingPane(0, path.Regular, path.Regularity);
            if (result == -1)
            {
                // Sending Indeterminate lets the path control's listeners deselect their active
                // tile.
                focusFaderPath.SendToDisplays(noPath);
            }
        }

        /// <summary>
        /// Assigner function that stores the current focus fader path.
        /// </summary>
        private sealed class FocusFaderPathFunction : AssignerFunction, IProjectItem
        {
            /// <summary>
            /// The data version of project item.
            /// </summary>
            private const int dataVersion = 1;

            /// <summary>
            /// The output count of the focus fader path.
            /// </summary>
            private const int outputCount = 1;

            /// <summary>
            /// Flag to say unsaved data exists.
            /// </summary>
            private bool unsavedData;

            /// <summary>
            /// Initializes a new instance of the <see cref="FocusFaderPathFunction"/> class.
            /// </summary>
            /// <param name="name">The name of the function.</param>
            public FocusFaderPathFunction(string name)
                : base(name, AssignerRegularity.Global, 0, 0, DisplayAs.DisplayString, null, InputValidity.InputOk, OutputValidity.OutputOk, DisplayUnits.None)
            {
                // Without a client, the function is never registered as a project item. The focus
                // path then is neither saved nor loaded.
                if (Singleton<Project.ClientResolver>.Instance.Client != null)
                    Singleton<Project.ClientResolver>.Instance.Client.AddProjectItem(this);
            }

            /// <summary>
            /// The trace source for the focus fader path function.
            /// </summary>
            private static readonly SeverityTraceSource source = new SeverityTraceSource("FocusFaderPath");

            /// <summary>
            /// Input point for the focus fader path.
            /// </summary>
            /// <param name="value">The value received.</param>
            protected override void Input(ValueEventArgs value)
            {
                var r = value as RegularityRegularValueEventArgs;
                if (r == null)
                {
                    return;
                }

                // Re-sending the same path would mark the project as unsaved when nothing has
                // changed.
                if (r.Equals(LastDisplayedValue))
                {
                    return;
                }

                // Slave regularities are never stored as focus, so the previous path stays in
                // place.
                if (AssignerRegularityHelper.IsSlaveRegularity(r.Regularity))
                {
                    return;
                }

                SendToDisplays(r);
                // Only a real change sets this flag. Load and Clear send values without setting
                // it.
                unsavedData = true;
            }

            string IProjectItem.Name()
            {
                return "FocusFaderPath";
            }

            string IProjectItem.FileName()
            {
                return ((IProjectItem)this).Name();
            }

            int IProjectItem.DataMajorVersion()
            {
                return dataVersion;
            }

            int IProjectItem.DataMinorVersion()
            {
                // The minor version returns the same constant as the major version, so both are 1.
                return dataVersion;
            }

            bool IProjectItem.UnsavedData()
            {
                return unsavedData;
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                unsavedData = false;
            }

            void IProjectItem.Save(out byte[] data)
            {
                // The path can be null if nothing has been displayed. Load then treats a null Path
                // as nothing to restore.
                var r = new FocusFaderPathMemento { Path = LastDisplayedValue as RegularityRegularValueEventArgs };
                IProjectItem item = this;
                var result = new ProjectItemMemento(
                    r,
                    item.Name(),
                    item.FileName(),
                    item.DataMajorVersion(),
                    item.DataMinorVersion(),
                    item.UnsavedData());

                data = item.SerializeData(result);
            }

            void IProjectItem.Load(byte[] data)
            {
                if (data == null)
                {
                    source.TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}", ((IProjectItem)this).Name());
                    return;
                }

                var result = ((IProjectItem)this).DeserializeData(data);
                // A missing memento is treated as corrupt data rather than an empty project.
                if (result == null || result.Memento == null)
                {
                    throw new NullReferenceException("Memento is null.");
                }

                var pmemento = result.Memento as FocusFaderPathMemento;
                if (pmemento == null)
                {
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", result.Memento.GetType(), typeof(FocusFaderPathMemento)));
                }

                // A project saved with no focus keeps whatever path is currently shown.
                if (pmemento.Path == null)
                {
                    return;
                }

                SendToDisplays(pmemento.Path);
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            void IProjectItem.Clear()
            {
                // This is the same Indeterminate, 0 value that means "no path" everywhere else.
                SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.Indeterminate, 0));
            }

            byte[] IProjectItem.SerializeData(ProjectItemMemento memento)
            {
                // The type list must include every memento type the serializer may meet.
                // DeserializeData uses the same list.
                return new DatabaseSet().RebuildNode(memento, new List<Type> { typeof(FocusFaderPathMemento) });
            }

            ProjectItemMemento IProjectItem.DeserializeData(byte[] data)
            {
                if (!((IProjectItem)this).CheckValidDataVersion(data))
                {
                    throw new System.IO.InvalidDataException(
                        "Bad data version for " + ((IProjectItem)this).Name());
                }

                return new DatabaseSet().DetachMenu(
                           data,
                           new List<Type>
                               {
                                   typeof(
                                       FocusFaderPathMemento)
                               });
            }

            bool IProjectItem.CheckValidDataVersion(byte[] data)
            {
                int majorVersion = ClientDataHeader.GetMajorVersion(data);
                // Data from this version or older is accepted. A higher major version is rejected
                // before deserializing.
                return majorVersion <= ((IProjectItem)this).DataMajorVersion();
            }
        }
    }
}
