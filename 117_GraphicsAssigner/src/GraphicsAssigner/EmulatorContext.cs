using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using Project;

namespace GraphicsAssigner
{
    /// <summary>
    /// An emulated serve panel that allows a user to access information about selected path number.
    /// </summary>
    public class EmulatorContext : Singleton<EmulatorContext>
    {
        /// <summary>
        /// Overview panel that reports moved paths.
        /// </summary>
        private TextFileList overviewPanel;

        /// <summary>
        /// The selected master path assignment.
        /// </summary>
        private SelectedPath selectedPath;

        /// <summary>
        /// Collection of path number assignments.
        /// </summary>
        private List<PathNumber> pathNumbers;

        /// <summary>
        /// Collection of path mode assignments.
        /// </summary>
        private List<PathMode> pathModes;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EmulatorContext()
        {
        }

        /// <summary>
        /// Value used when no path is selected.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs noPath =
            new RegularityRegularValueEventArgs(AssignerRegularity.None, 0);

        /// <summary>
        /// Instantiates emulator server panel.
        /// </summary>
        public void GenerateNode()
        {
            // Two number displays share one selection: the short form shows the raw number, while
            // the long form pads it to three digits, so display number 7 becomes "007". With no
            // path they show "-" and "---".
            pathNumbers = new List<PathNumber>
                              {
                                  new PathNumber("MasterSelectedPathShortFormatRegular", "{0}", "-"),
                                  new PathNumber("MasterSelectedPathLongFormatRegular", "{0:000}", "---")
                              };
            // The mode displays follow the same short and long pairing, with false choosing the
            // short label and true the long label.
            pathModes = new List<PathMode>
                              {
                                  new PathMode("MasterSelectedPathShortFormatRegularity", false),
                                  new PathMode("MasterSelectedPathLongFormatRegularity", true)
                              };
            // The number and mode lists must exist before this point because SelectedPath keeps
            // these same list instances and updates them on every input.
            selectedPath = new SelectedPath("MasterSelectedPath", pathNumbers, pathModes);
            // The as-cast yields null if the "Overview" emulator is missing or of another type,
            // and the next line would then throw.
            overviewPanel = Singleton<ActivatorLoader>.Instance.FreeEmulator("Overview") as TextFileList;

            // Subscribing last means a moved-path event can only arrive once selectedPath and both
            // lists are built.
            overviewPanel.previousUserData += OnPathMoved;
        }

        /// <summary>
        /// Called when a user requests consolidate drive this panel.
        /// </summary>
        /// <param name="channelIndex">Index of channel being moved.</param>
        /// <param name="position">The position of moving window in the panel.</param>
        private void OnPathMoved(int channelIndex, int position)
        {
            // Nothing has been displayed yet, or the last value was of another type, so there is
            // no selection to check.
            var focusedValue = selectedPath.LastDisplayedValue as RegularityRegularValueEventArgs;

            // If there is no selection or no overview panel, there is nothing to reconcile and the
            // displays are left as they are.
            if ((focusedValue == null) || (overviewPanel == null))
            {
                return;
            }

            // Get the master channel from the panel.
            int masterChannel = overviewPanel.ShowDockingPane(0, focusedValue.Regular, focusedValue.Regularity);

            // Are we still tracking the master?
            if (masterChannel == -1)
            {
                // A result of -1 means the selected master is no longer on the overview panel. The
                // selection and every dependent display are therefore reset to the no-path value
                // together, so they never disagree.
                selectedPath.SendToDisplays(noPath);

                // The displays are reset directly rather than through Input, so the modified flag
                // stays unchanged and the reset does not mark the project as unsaved.
                foreach (PathNumber pathNumber in pathNumbers)
                {
                    pathNumber.AttachImage(noPath.Regularity, noPath.Regular);
                }

                foreach (PathMode pathMode in pathModes)
                {
                    pathMode.BatchBuildForm = noPath.Regularity;
                }
            }
        }

        #region /* INNER CLASS: Selected Path */
        /// <summary>
        /// Represents the details of the currently selented path.
        /// </summary>
        private sealed class SelectedPath : AssignerFunction, IProjectItem
        {
            /// <summary>
            /// Project item major version.
            /// </summary>
            private const int majorVersion = 1;

            /// <summary>
            /// Project item minor version.
            /// </summary>
            private const int minorVersion = 1;

            /// <summary>
            /// The path number observers.
            /// </summary>
            private readonly List<PathNumber> pathNumbers;

            /// <summary>
            /// The path mode observers.
            /// </summary>
            private readonly List<PathMode> pathModes;

            /// <summary>
            /// Project item modified flag;
            /// </summary>
            private bool modified;

            /// <summary>
            /// Initializes a new instance of the SelectedPath class.
            /// </summary>
            /// <param name="name">The assignment name.</param>
            /// <param name="numbers">Path number assignments.</param>
            /// <param name="modes">Path mode assignments.</param>
            public SelectedPath(string name,
                                 List<PathNumber> numbers,
                                 List<PathMode> modes)
                : base(
                    name,
                    AssignerRegularity.Master,
                    0,
                    0,
                    DisplayAs.SlavePath,
                    null,
                    InputValidity.ContinuousSingleValue,
                    OutputValidity.MultipleRegulars,
                    DisplayUnits.None,
                    LedColourType.OffBrightBlueBright,
                    true
                    )
            {
                // The lists are shared with EmulatorContext, so resets made there and inputs
                // handled here both reach the same displays.
                pathNumbers = numbers;
                pathModes = modes;

                // The item is registered with the project only when a client exists. Without a
                // client the selection still drives the displays but is never saved or loaded.
                if (Singleton<ClientResolver>.Instance.Client != null)
                {
                    Singleton<ClientResolver>.Instance.Client.AddProjectItem(this);
                }
            }

            #region Trace/Logging

            /// <summary>
            /// Severity trace source for class
            /// </summary>
            private static readonly SeverityTraceSource traceSource =
                new SeverityTraceSource("MasterSelectedPath", true);

            #endregion

            /// <summary>
            /// Handle new input
            /// </summary>
            /// <param name="e"> Event arguments containing the value.</param>
            protected override void Input(ValueEventArgs e)
            {
                // Inputs of any other value type are silently ignored.
                var eventArgs = e as RegularityRegularValueEventArgs;

                if (eventArgs == null)
                {
                    return;
                }

                // Ignore if it is the same as LastDisplayedValue.
                if (eventArgs.Equals(LastDisplayedValue))
                {
                    return;
                }

                // Set the new value and display it.
                SendToDisplays(eventArgs);
                // Only user input sets this flag. Load, Clear and the overview reset do not, so
                // restoring a project does not make it look unsaved.
                modified = true;

                foreach (PathNumber pathNumber in pathNumbers)
                {
                    pathNumber.AttachImage(eventArgs.Regularity, eventArgs.Regular);
                }

                foreach (PathMode pathMode in pathModes)
                {
                    pathMode.BatchBuildForm = eventArgs.Regularity;
                }
            }

            #region IProjectItem Interface

            /// <summary>
            /// This name is also used as the file name and in trace messages, so changing it
            /// changes where saved data is found.
            /// </summary>
            string IProjectItem.Name()
            {
                return "MasterSelectedPath";
            }

            string IProjectItem.FileName()
            {
                return ((IProjectItem) this).Name();
            }

            /// <summary>
            /// These must match majorVersion and minorVersion. Loading rejects data whose major
            /// version is higher than the value returned here.
            /// </summary>
            int IProjectItem.DataMajorVersion()
            {
                return 1;
            }

            int IProjectItem.DataMinorVersion()
            {
                return 1;
            }

            bool IProjectItem.UnsavedData()
            {
                return (modified);
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                modified = false;
            }

            void IProjectItem.Save(out byte[] data)
            {
                // If the last displayed value is not a path value, Path is saved as null, and Load
                // then leaves the displays untouched.
                var memento = new MasterSelectedPathMemento {Path = LastDisplayedValue as RegularityRegularValueEventArgs};
                IProjectItem projectItem = this;
                var itemMemento = new ProjectItemMemento(memento, projectItem.Name(), projectItem.FileName(), projectItem.DataMajorVersion(), projectItem.DataMinorVersion(), projectItem.UnsavedData());
                data = projectItem.SerializeData(itemMemento);
            }

            void IProjectItem.Load(byte[] data)
            {
                // Missing data only produces a warning and leaves the current selection as it is.
                // Corrupt or wrongly typed data, by contrast, throws below.
                if (data == null)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}",
                                            ((IProjectItem) this).Name());
                    return;
                }

                ProjectItemMemento projectItemMemento = ((IProjectItem) this).DeserializeData(data);

                if (projectItemMemento == null || projectItemMemento.Memento == null)
                {
                    throw new System.NullReferenceException("Memento is null.");
                }

                var memento = projectItemMemento.Memento as MasterSelectedPathMemento;

                if (memento == null)
                {
                    throw new System.InvalidCastException(
                        string.Format("Memento is of type {0}, but expected {1}.",
                                      projectItemMemento.Memento.GetType(),
                                      typeof (MasterSelectedPathMemento)));
                }

                // A saved empty selection leaves the displays unchanged and does not clear them.
                if (memento.Path == null)
                {
                    return;
                }

                // A slave path stored in the project is not restored as the master selection. It
                // is replaced by the no-path value.
                RegularityRegularValueEventArgs path =
                    AssignerRegularityHelper.IsSlaveRegularity(memento.Path.Regularity)
                        ? new RegularityRegularValueEventArgs(AssignerRegularity.None, 0)
                        : memento.Path;

                // Set the new value and display it.
                SendToDisplays(path);

                foreach (PathNumber pathNumber in pathNumbers)
                {
                    pathNumber.AttachImage(path.Regularity, path.Regular);
                }

                foreach (PathMode pathMode in pathModes)
                {
                    pathMode.BatchBuildForm = path.Regularity;
                }
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            /// <summary>
            /// Clearing resets the displays but not the modified flag.
            /// </summary>
            void IProjectItem.Clear()
            {
                var argsEventArgs = new RegularityRegularValueEventArgs(AssignerRegularity.None, 0);
                SendToDisplays(argsEventArgs);

                foreach (PathNumber pathNumber in pathNumbers)
                {
                    pathNumber.AttachImage(argsEventArgs.Regularity, argsEventArgs.Regular);
                }

                foreach (PathMode pathMode in pathModes)
                {
                    pathMode.BatchBuildForm = argsEventArgs.Regularity;
                }
            }

            byte[] IProjectItem.SerializeData(ProjectItemMemento memento)
            {
                var databaseSet = new DatabaseSet();
                // The memento type is listed so the serializer can handle the derived memento
                // object. Serializing and deserializing must use the same list.
                var typeList = new List<System.Type> { typeof(MasterSelectedPathMemento) };
                return databaseSet.RebuildNode(memento, typeList);
            }

            ProjectItemMemento IProjectItem.DeserializeData(byte[] data)
            {
                // Only the major version is checked. Data from any equal or older major version is
                // accepted, whatever its minor version.
                if (!((IProjectItem)this).CheckValidDataVersion(data))
                    throw new System.IO.InvalidDataException("Bad data version for " + ((IProjectItem)this).Name());

                var databaseSet = new DatabaseSet();
                var types = new List<System.Type> { typeof (MasterSelectedPathMemento) };
                return databaseSet.DetachMenu(data, types);
            }

            bool IProjectItem.CheckValidDataVersion(byte[] data)
            {
                int dataMajorVersion = ClientDataHeader.GetMajorVersion(data);
                return dataMajorVersion <= ((IProjectItem)this).DataMajorVersion();
            }

            #endregion /* IProjectItem Interface implementation */
        }
        #endregion

        #region /* INNER CLASS: Path */
        /// <summary>
        /// Represents the path Numbers of the selected path if it is the same item as the emulator item
        /// </summary>
        private class PathNumber : AssignerFunction
        {
            /// <summary>
            /// Format string that is used to format the display.
            /// </summary>
            private readonly string format;

            /// <summary>
            /// The value to display if the path is not the selected path.
            /// </summary>
            private readonly string unselectedText;

            /// <summary>
            /// The path.
            /// </summary>
            private AssignerRegularity regularity;

            /// <summary>
            /// The path number.
            /// </summary>
            private int regular;

            /// <summary>
            /// The display number after the path map is taken into consideration.
            /// </summary>
            private int displayNumber = -1;

            /// <summary>
            /// Initializes a new instance of the PathNumber class.
            /// </summary>
            /// <param name="name">The assignment name.</param>
            /// <param name="displayFormat">The format the path is displayed as.</param>
            /// <param name="noPathText">The value to display if the path is not the selected path.</param>
            public PathNumber(string name,
                             string displayFormat,
                             string noPathText)
                : base(
                    name,
                    AssignerRegularity.Master,
                    0,
                    0,
                    DisplayAs.Text,
                    new TextValueEventArgs(noPathText),
                    InputValidity.NoInput,
                    OutputValidity.MultipleRegulars,
                    DisplayUnits.None,
                    LedColourType.OffBrightBlueBright,
                    true
                    )
            {
                format = displayFormat;
                unselectedText = noPathText;

                // Add a callback to when the path map is changed so the display
                // can be kept up to date.
                PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
            }

            /// <summary>
            /// Handles new input, but always discards it and does nothing.
            /// </summary>
            /// <param name="e">Event arguments containing the value.</param>
            protected override void Input(ValueEventArgs e)
            {
            }

            /// <summary>
            /// Attach to the image with the specified path type and path number
            /// </summary>
            /// <param name="pathRegularity">The path you are attaching to.</param>
            /// <param name="pathRegular">The path number you are attaching to.</param>
            public void AttachImage(AssignerRegularity pathRegularity, int pathRegular)
            {
                regularity = pathRegularity;
                regular = pathRegular;
                UpdateDisplay();
            }

            /// <summary>
            /// Called when the path map has been changed.
            /// </summary>
            /// <param name="sender">The <see cref="PathNumMapViewer"/> instance.</param>
            /// <param name="e">The path type whose map changed.</param>
            private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
            {
                // Map changes for other path types cannot alter this display number, so they are
                // ignored.
                if (e.Regularity == regularity)
                {
                    UpdateDisplay();
                }
            }

            /// <summary>
            /// Sends the formatted value the the displays.
            /// </summary>
            private void UpdateDisplay()
            {
                // A result of -1 is treated as unmapped and shows the unselected text in place of
                // a number.
                int newDisplayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);

                // The display is sent only when the mapped number actually changes, so repeated
                // attaches and map events do not resend it.
                if (displayNumber == newDisplayNumber)
                {
                    return;
                }

                displayNumber = newDisplayNumber;
                // The format is applied to the mapped display number, not the raw path number, so
                // the two can differ when the path map renumbers paths.
                SendToDisplays(displayNumber != -1
                                   ? (ValueEventArgs)
                                     new TextValueEventArgs(string.Format(format, displayNumber))
                                   : new TextValueEventArgs(unselectedText));
            }
        }
        #endregion

        #region /* INNER CLASS: Path Mode */
        /// <summary>
        /// Shows the path mode in use.
        /// </summary>
        private class PathMode : AssignerFunction
        {
            /// <summary>
            /// Long label or short label?
            /// </summary>
            private readonly bool longLabel;

            /// <summary>
            /// The path type.
            /// </summary>
            private AssignerRegularity regularity;

            /// <summary>
            /// Initializes a new instance of the PathMode class.
            /// </summary>
            /// <param name="name">The assignment name.</param>
            /// <param name="useLongLabel">Long label or short label?</param>
            public PathMode(string name, bool useLongLabel)
                : base(
                    name,
                    AssignerRegularity.Master,
                    0,
                    0,
                    DisplayAs.Text,
                    new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.None)),
                    InputValidity.NoInput,
                    OutputValidity.MultipleRegulars,
                    DisplayUnits.None,
                    LedColourType.OffBrightBlueBright,
                    true
                    )
            {
                longLabel = useLongLabel;
            }

            /// <summary>
            /// Sets the new value and ensures a display update.
            /// </summary>
            public AssignerRegularity BatchBuildForm
            {
                set
                {
                    // Setting the same path type again sends nothing, which keeps resets and
                    // repeated inputs from flooding the displays.
                    if (regularity == value)
                    {
                        return;
                    }

                    regularity = value;
                    UpdateDisplay();
                }
            }

            /// <summary>
            /// Discards the incoming value.
            /// </summary>
            /// <param name="e">Ignored value.</param>
            protected override void Input(ValueEventArgs e)
            {
            }

            /// <summary>
            /// Sends the path mode type value to the displays in use.
            /// </summary>
            private void UpdateDisplay()
            {
                string label = longLabel ? AssignerRegularityHelper.LongLabel(regularity) : AssignerRegularityHelper.Label(regularity);
                SendToDisplays(new TextValueEventArgs(label));
            }
        }
        #endregion
    }
}
