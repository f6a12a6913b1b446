using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The edited matrices of the console configuration: a MatrixViewModel per stored matrix, its
    /// inputs capped at "MatrixMaxInputs" of ConsoleConfiguration.cfg, its outputs taken from the
    /// matrix output channels the other matrices leave; the matrix output paths are the
    /// MatrixOutputs collection. Written from its callers (ConsoleConfigurationViewModel,
    /// ConsoleConfigBackingData).
    /// </summary>
    public class MatricesViewModel : UIFramework.ViewModel
    {
        private readonly PathCollectionSelectorViewModel pathCollectionSelector;

        public MatricesViewModel(PathCollectionSelectorViewModel pathCollectionSelector,
            BackingDataMatricesViewModel backingDataMatrices, ConsoleConfigurationViewModel consoleConfiguration)
        {
            this.pathCollectionSelector = pathCollectionSelector;
            int maxInputs = int.Parse(ConsoleConfigurationUtils.SettingValues("MatrixMaxInputs").Single());
            Matrices = new ObservableCollection<MatrixViewModel>();
            foreach (int regular in backingDataMatrices.MatrixRegulars)
            {
                var matrix = new MatrixViewModel(regular.ToString(), maxInputs, consoleConfiguration);
                matrix.RequestSetOutputs += OnRequestSetOutputs;
                Matrices.Add(matrix);
            }
            AddChildren(Matrices);
        }

        public ObservableCollection<MatrixViewModel> Matrices { get; private set; }

        public PathCollectionViewModel MatrixOutputPathCollectionViewModel { get; private set; }

        public void InitPathCollection(PathCollectionViewModel matrixOutputs)
        {
            MatrixOutputPathCollectionViewModel = matrixOutputs;
            OnPropertyChanged("MatrixOutputPathCollectionViewModel");
        }

        /// <summary>Takes the stored inputs and output counts, dropping the edits.</summary>
        public void InitFromGlobalMemberBackingData(BackingDataMatricesViewModel backingDataMatrices)
        {
            for (int i = 0; i < Matrices.Count && i < backingDataMatrices.MatrixRegulars.Count; i++)
            {
                int regular = backingDataMatrices.MatrixRegulars[i];
                Matrices[i].SetInputs(backingDataMatrices.GetNumInputs(regular));
                Matrices[i].SetOutputs(backingDataMatrices.GetOutputChannels(regular).Count);
            }
        }

        private void OnRequestSetOutputs(object sender, EventArgs e)
        {
            var matrix = (MatrixViewModel)sender;
            int requested = ((IntValueEventArgs)e).IntValue;
            int available = AssignerRegularity.PerMatrixChan.NumRegulars()
                - Matrices.Where(other => !ReferenceEquals(other, matrix)).Sum(other => other.Outputs);
            matrix.SetOutputs(Math.Max(0, Math.Min(requested, available)));
        }
    }
}
