using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The console's matrices as the audio server holds them: per matrix (a PerMatrix regular) its
    /// number of inputs ("NumInputs") and its output channels ("OutputChannels", PerMatrixChan
    /// regulars), each sent with the apply's feedback. Written from its callers
    /// (ConsoleConfigBackingData, MatricesViewModel).
    /// </summary>
    public class BackingDataMatricesViewModel : UIFramework.ViewModel
    {
        private readonly List<int> matrixRegulars;
        private readonly Dictionary<int, ValueStorage<int>> numInputs = new Dictionary<int, ValueStorage<int>>();
        private readonly Dictionary<int, ValueStorage<List<int>>> outputChannels = new Dictionary<int, ValueStorage<List<int>>>();

        public BackingDataMatricesViewModel(IValueStorageSendStatusFeedback feedback)
        {
            matrixRegulars = AssignerRegularity.PerMatrix.AllRegulars().ToList();
            foreach (int regular in matrixRegulars)
            {
                string instanceId = AssignerRegularity.PerMatrix.ToString() + regular;

                var inputsControl = new EventAssignerControl("Matrix_NumInputsControl", AssignerRegularity.PerMatrix, regular, 0);
                var inputs = new ValueStorage<int>(inputsControl, instanceId, feedback);
                numInputs[regular] = inputs;
                inputsControl.DisplayChanged += (sender, e) =>
                {
                    var intValue = e as IntValueEventArgs;
                    if (intValue != null) inputs.StoredValue = intValue.IntValue;
                    OnMatricesChanged();
                };
                Assigner.TheAssigner.AssignByName(inputsControl, "NumInputs", AssignerRegularity.PerMatrix, regular, 0,
                    AssignerFunctionLocation.AudioServer);

                var outputsControl = new EventAssignerControl("Matrix_OutputChannelsControl", AssignerRegularity.PerMatrix, regular, 0);
                var outputs = new ValueStorage<List<int>>(outputsControl, instanceId, feedback) { StoredValue = new List<int>() };
                outputChannels[regular] = outputs;
                outputsControl.DisplayChanged += (sender, e) =>
                {
                    var listValue = e as IntListValueEventArgs;
                    if (listValue != null) outputs.StoredValue = listValue.IntListValue.ToList();
                    OnMatricesChanged();
                };
                Assigner.TheAssigner.AssignByName(outputsControl, "OutputChannels", AssignerRegularity.PerMatrix, regular, 0,
                    AssignerFunctionLocation.AudioServer);
            }
        }

        public event EventHandler MatricesChanged;

        /// <summary>The matrices' regulars, in the order MatricesViewModel lists them.</summary>
        public IList<int> MatrixRegulars
        {
            get { return matrixRegulars; }
        }

        public int GetNumInputs(int matrixRegular)
        {
            return numInputs[matrixRegular].StoredValue;
        }

        public IList<int> GetOutputChannels(int matrixRegular)
        {
            return outputChannels[matrixRegular].StoredValue;
        }

        /// <summary>The matrix output channels no matrix holds.</summary>
        public IEnumerable<int> FreeOutputChannels
        {
            get
            {
                var held = new HashSet<int>(outputChannels.Values.SelectMany(outputs => outputs.StoredValue));
                return AssignerRegularity.PerMatrixChan.AllRegulars().Where(regular => !held.Contains(regular));
            }
        }

        /// <summary>
        /// Requests the edited matrices' inputs and output counts where they differ from the stored
        /// ones: a matrix keeps its first output channels and takes free ones in order. True when
        /// anything was requested.
        /// </summary>
        public bool ApplyMatricesUpdates(IEnumerable<MatrixViewModel> updatedMatrices)
        {
            bool changed = false;
            var freeOutputs = new Queue<int>(FreeOutputChannels);
            var updates = updatedMatrices.Take(matrixRegulars.Count).ToList();
            for (int i = 0; i < updates.Count; i++)
            {
                int regular = matrixRegulars[i];
                if (updates[i].Inputs != numInputs[regular].StoredValue)
                {
                    numInputs[regular].SendValueToAssigner(new IntValueEventArgs(updates[i].Inputs));
                    changed = true;
                }

                List<int> outputs = outputChannels[regular].StoredValue;
                if (updates[i].Outputs != outputs.Count)
                {
                    var newOutputs = outputs.Take(updates[i].Outputs).ToList();
                    while (newOutputs.Count < updates[i].Outputs && freeOutputs.Count > 0)
                    {
                        newOutputs.Add(freeOutputs.Dequeue());
                    }
                    outputChannels[regular].SendValueToAssigner(new IntListValueEventArgs(newOutputs));
                    changed = true;
                }
            }
            return changed;
        }

        private void OnMatricesChanged()
        {
            var handler = MatricesChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
