/*
 * Mirrors one matrix's input count and its list of output paths, fed by two listeners that the
 * constructor creates and assigns. The listener on "NumInputs" sets NumInputs, and the one on
 * "OutputChannels" rebuilds Paths from a path list, keeping only PerMatrixChan entries. Each
 * accepted update raises OnMatrixReconfigured with the matrix number. NumOutputs and every lookup
 * method read Paths, so they reflect the latest path list. The layer-change and start-index events
 * accept subscriptions but discard them.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.GraphicsAssignerLib
{
    public class MatrixLayer : IAssignerLayer
    {
        private static readonly SeverityTraceSource s_severityTraceSource = new SeverityTraceSource("MatrixLayer");

        /// <summary>
        /// Raised with MatrixNum after each accepted input-count or path-list update, so
        /// subscribers can re-read this layer.
        /// </summary>
        public event MatrixReconfiguredDelegate OnMatrixReconfigured;
        public delegate void MatrixReconfiguredDelegate(int matrixNum);

        public int MatrixNum { get; private set; }
        public List<RegularAndRegularity> Paths { get; private set; }

        /// <summary>
        /// The number of inputs connected to this matrix
        /// </summary>
        public int NumInputs { get; private set; }
        /// <summary>
        /// The number of outputs connected to this matrix
        /// </summary>
        public int NumOutputs { get => GetNumberOfRegulars(); }

        /// <summary>
        /// True when either count is zero; for example, 8 inputs with no paths still counts as
        /// empty.
        /// </summary>
        public bool IsEmpty { get => NumInputs == 0 || NumOutputs == 0; }

        public MatrixLayer(int matrixNum)
        {
            MatrixNum = matrixNum;
            Paths = new List<RegularAndRegularity>();

            // Named after the matrix number so that each matrix gets its own listener; its
            // DisplayChanged handler rebuilds Paths whenever this matrix's OutputChannels value
            // changes.
            var outputChanAssignable = new PRIRORA.AssignerLib.AutoEventAssignerControl($"Matrix{MatrixNum}OutputsListener", AssignerRegularity.PerConsole, 0, 0);
            outputChanAssignable.DisplayChanged += this.AllocateMemory;
            Assigner.TheAssigner.AssignByName(outputChanAssignable, "OutputChannels", AssignerRegularity.PerMatrix, MatrixNum, 0, AssignerFunctionLocation.Here);

            var inputDirectory = new PRIRORA.AssignerLib.AutoEventAssignerControl($"Matrix{MatrixNum}InputsListener", AssignerRegularity.PerConsole, 0, 0);
            inputDirectory.DisplayChanged += this.LoadTextFile;
            Assigner.TheAssigner.AssignByName(inputDirectory, "NumInputs", AssignerRegularity.PerMatrix, MatrixNum, 0, AssignerFunctionLocation.Here);
        }
        private void LoadTextFile(object name, ValueEventArgs layer)
        {
            // Any value that is not an integer is ignored, and no reconfiguration event is raised.
            if (!(layer is IntValueEventArgs ve))
                return;
            NumInputs = ve.IntValue;
            OnMatrixReconfigured?.Invoke(MatrixNum);
        }

        private void AllocateMemory(object name, ValueEventArgs layer)
        {
            if (!(layer is PathListValueEventArgs ve))
                return;

            // Clearing first makes each path list replace the previous one rather than extend it;
            // the event at the end fires even if no entry was kept.
            Paths.Clear();

            foreach (PathListValueEventArgs.PathId pair in ve.PathIds)
            {
                if (pair.Regularity == AssignerRegularity.PerMatrixChan)
                {
                    // Only per-matrix-channel paths are stored, and any others are logged and
                    // skipped. When entries are dropped, Paths positions no longer line up with
                    // positions in the received list.
                    Paths.Add(new RegularAndRegularity(pair.Regularity, pair.Regular));
                }
                else
                {
                    s_severityTraceSource.TraceEvent(TraceEventType.Error, 0, "MatrixLayer {0} received non-PerMatrixChan path ID {1} {2}", MatrixNum, pair.Regularity, pair.Regular);
                }
            }

            OnMatrixReconfigured?.Invoke(MatrixNum);
        }

        public bool GetRegular(int index, out int regular, out AssignerRegularity regularity)
        {
            // Discards the element flag, which GetElementAt always sets to None.
            return GetElementAt(index, out regular, out regularity, out LayerElementFlagEnum _);
        }
        public bool GetElementAt(int index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum elementFlag)
        {
            elementFlag = LayerElementFlagEnum.None;
            // An out-of-range index yields zeros and false; with 3 paths, both index 3 and index
            // -1 fail.
            if (index < 0 || index >= Paths.Count)
            {
                regularity = 0;
                regular = 0;
                return false;
            }
            regularity = Paths[index].Regularity;
            regular = Paths[index].Regular;
            return true;
        }

        public int GetNumberOfRegulars()
        {
            return Paths.Count;
        }

        public bool GetLastRegular(out int regular, out AssignerRegularity regularity)
        {
            if (Paths.Count == 0)
            {
                regularity = 0;
                regular = 0;
                return false;
            }
            // The last entry sits at Count - 1; with 4 paths that is slot 3.
            var slot = Paths.Count - 1;
            regularity = Paths[slot].Regularity;
            regular = Paths[slot].Regular;
            return true;
        }

        public int IndexOfRegular(int index, int regular, AssignerRegularity regularity)
        {
            // Linear search that starts at index, with a negative index clamped to 0, and returns
            // the first match at or after it, or -1 if there is none. For paths [A, B, A],
            // searching for A from 1 returns 2.
            for (int i = index < 0 ? 0 : index; i < Paths.Count; i++)
            {
                if (Paths[i].Regularity == regularity && Paths[i].Regular == regular)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Only here to comply to an event that layer manager uses, we know nothing about it, but the channels have changed
        /// Do nothing
        /// </summary>
        public event LayerChangeDelegate OnLayerChanged { add { } remove { } }
        public int GetNumberOfFunctionIndexes()
        {
            // Always returns -1 rather than a count.
            return -1;
        }
        /// <summary>
        /// Subscriptions to these start-index events are discarded, so handlers attached here are
        /// never called.
        /// </summary>
        public event ResetStartIndexDelegate OnResetStartIndex { add { } remove { } }
        public event SetStartIndexDelegate OnSetStartIndex { add { } remove { } }
    }
}
