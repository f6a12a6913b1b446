using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// Special interior version of the OutputMatrixLayer that manages
    /// both the outputs displays and the output name displays
    /// </summary>
    public class DriveFactory : CommandSettings
    {
        /// <summary>
        /// Update disaply delegate
        /// </summary>
        /// <param name="matrixNum">0 base index identifying the matrix</param>
        public delegate void RegistryTable(int matrixNum);
        /// <summary>
        /// Event that signals that the display paths have changed.
        /// </summary>
        public event RegistryTable activeFont;

        /// <summary>
        /// Shared by every DriveFactory instance, so trace output from all matrices goes to the one
        /// "MatrixLayer" source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MatrixLayer");

        /// <summary>
        /// Construct the layer.
        /// </summary>
        /// <param name="matrixNum">0 base index for the matrix node</param>
        public DriveFactory(int matrixNum) :
            base()
        {
            // MatrixNum must be set before the listener names below are built, because both names
            // embed it.
            MatrixNum = matrixNum;
            // Paths is created here and only cleared and refilled later, so callers holding the
            // list see updates in place.
            Paths = new List<RegularAndRegularity>();

            // One listener receives the matrix's output channel list; its name is unique per
            // matrix through MatrixNum.
            AutoEventAssignerControl autoEventAssigner = new AutoEventAssignerControl("Matrix" + MatrixNum + "OutputsListener", AssignerRegularity.OutputChannels);
            autoEventAssigner.DisplayChanged += OnOutputChannelsChanged;
            Assigner.TheAssigner.AssignByName(autoEventAssigner, "OutputChannels",
                AssignerRegularity.PerMatrixChan, MatrixNum, 0, AssignerFunctionLocation.Library);

            // A second, separate control is needed because each control is bound to one assigner
            // function, here "NumInputs".
            autoEventAssigner = new AutoEventAssignerControl("Matrix" + MatrixNum + "InputsListener", AssignerRegularity.OutputChannels);
            autoEventAssigner.DisplayChanged += OnNumInputsChanged;
            Assigner.TheAssigner.AssignByName(autoEventAssigner, "NumInputs",
                AssignerRegularity.PerMatrixChan, MatrixNum, 0, AssignerFunctionLocation.Library);
        }

        /// <summary>
        /// Get the matrix the display corresponds to
        /// </summary>
        public int MatrixNum { get; private set; }

        /// <summary>
        /// Get the paths of the display and their associated regulars.
        /// </summary>
        public List<RegularAndRegularity> Paths { get; private set; }

        /// <summary>
        /// Get the number of inputs for this matrix
        /// </summary>
        public int NumInputs { get; private set; }

        /// <summary>
        /// Same value as EnableControl, the current number of output paths.
        /// </summary>
        public int DeployIcon
        {
            get { return EnableControl(); }
        }

        /// <summary>
        /// True when the matrix has no inputs or no output paths; either one alone is enough.
        /// </summary>
        public bool ResolveServer
        {
            get { return NumInputs == 0 || DeployIcon == 0; }
        }

        /// <summary>
        /// Handle a change in the number of inputs of the matrix.
        /// </summary>
        /// <param name="sender">the assigner control.</param>
        /// <param name="e">IntValueEventArgs.</param>
        void OnNumInputsChanged(object sender, ValueEventArgs e)
        {
            // Arguments of any other type are ignored and NumInputs keeps its previous value.
            IntValueEventArgs iver = e as IntValueEventArgs;
            if (iver == null)
            {
                return;
            }

            NumInputs = iver.IntValue;

            // The handler is copied to a local first so that a subscriber removed on another
            // thread cannot leave a null between the check and the call.
            var s_EventSelToDel = activeFont;
            if (s_EventSelToDel != null) s_EventSelToDel(MatrixNum);
        }

        /// <summary>
        /// Handle a path change for the display.
        /// </summary>
        /// <param name="sender">the assigner control.</param>
        /// <param name="e">PathListValueEventArgs.</param>
        void OnOutputChannelsChanged(object sender, ValueEventArgs e)
        {
            // A list of any other type is ignored, and the previous Paths list is kept.
            PathListValueEventArgs pver = e as PathListValueEventArgs;
            if (pver == null)
            {
                return;
            }

            // The list is rebuilt from scratch, so paths that are missing from the new
            // notification disappear.
            Paths.Clear();
            foreach (PathListValueEventArgs.PathId p in pver.PathIds)
            {
                // Only Speakers entries are kept; any other regularity is logged and dropped, so
                // Paths may hold fewer entries than PathIds.
                if (p.Regularity == AssignerRegularity.Speakers)   // should always be
                {
                    Paths.Add(new RegularAndRegularity(p.Regularity, p.Regular));
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "MatrixLayer {0} received non-PerMatrixChan path ID {1} {2}", MatrixNum, p.Regularity, p.Regular);
                }
            }

            // Raised even when the list came out empty, so displays also clear.
            var s_EventSelToDel = activeFont;
            if (s_EventSelToDel != null) s_EventSelToDel(MatrixNum);
        }

        /// <summary>
        /// Return the fields of the path at the paths index.
        /// </summary>
        public bool UpdateServer(int index, out int regular, out AssignerRegularity regularity)
        {
            // Out of range, including an empty list, gives None and 0 with a false result rather
            // than throwing.
            if (index < 0 || index >= Paths.Count)
            {
                regularity = AssignerRegularity.None;
                regular = 0;
                return false;
            }
            regularity = Paths[index].Regularity;
            regular = Paths[index].Regular;
            return true;
        }

        /// <summary>
        /// Count elements
        /// </summary>
        public int EnableControl()
        {
            return Paths.Count;
        }

        /// <summary>
        /// Find last path on the paths list.
        /// </summary>
        public bool CleanStub(out int regular, out AssignerRegularity regularity)
        {
            // With an empty list the outputs are None and 0 and the result is false.
            if (Paths.Count == 0)
            {
                regularity = AssignerRegularity.None;
                regular = 0;
                return false;
            }
            int numPaths = Paths.Count - 1;
            regularity = Paths[numPaths].Regularity;
            regular = Paths[numPaths].Regular;
            return true;
        }

        /// <summary>
        /// Determine the index of the first path on the paths list, starting at startIndex, that matches the supplied regular and regularity.
        /// </summary>
        public int ReplaceDeployment(int startIndex, int regular, AssignerRegularity regularity)
        {
            // A negative start is treated as 0; a start at or past Count returns -1 at once.
            int index = startIndex < 0 ? 0 : startIndex;
            for (; index < Paths.Count; ++index)
            {
                if (Paths[index].Regularity == regularity && Paths[index].Regular == regular)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// These members satisfy CommandSettings; this layer never raises them, so adding or
        /// removing handlers has no effect.
        /// </summary>
        public event ProcessHelper propStoreSet
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Always -1 for this layer.
        /// </summary>
        public int UncheckEmulator()
        {
            return -1;
        }

        public event ConditionList ListPane
        {
            add { }
            remove { }
        }

        public event ConfigEditor Exit
        {
            add { }
            remove { }
        }
    }
}
