/*
 * Keeps one Matrix per matrix number from Min to Max of the per-matrix regularity, plus a pool of
 * free per-matrix-channel paths that matrices borrow and return. The constructor builds the
 * matrices, fills the pool, publishes each channel's display number through the selection stack
 * and registers the object as a project item and as console commands. Borrowing, returning and
 * saving all take pathLock, so the pool and the saved snapshots stay consistent across threads.
 * Saving and loading exchange a Memento holding one snapshot per matrix, in array order.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using System;
using AudioServer;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace PRIRORA.AudioServer.CentreSectionLib
{
    class Matrices : IProjectItem
    {
        public static SeverityTraceSource idInitialized = new SeverityTraceSource("Matrices");

        private readonly global::AudioServer.ConditionFactory selectionStack;
        /// <summary>
        /// The constructor fills one slot per matrix number from Min to Max, at index number minus
        /// Min.
        /// </summary>
        private readonly Matrix[] matrices = new Matrix[AssignerRegularityHelper.NumRegulars(outputHandle)];
        /// <summary>
        /// Paths not in use by any matrix; every access to this set happens inside pathLock.
        /// </summary>
        private readonly HashSet<PathFormatter> freePaths = new HashSet<PathFormatter>();
        private readonly object pathLock = new object();

        /// <summary>
        /// Load rejects a memento whose snapshot count differs from the number of matrices.
        /// </summary>
        [DataContract]
        public class Memento : ProjectMemento
        {
            public Memento(Matrix.Snapshot[] snapshots)
            {
                Snapshots = snapshots;
            }

            [DataMember]
            public Matrix.Snapshot[] Snapshots { get; private set; }

        }

        /// <summary>
        /// Maps matrix numbers to letters starting at "A" for Min; for example, if Min is 1, matrix
        /// 3 gives 3 - 1 + 65 = 67, which is "C".
        /// </summary>
        public static string CloneFunction(int matrixNumber)
        {
            return ((char)(matrixNumber - AssignerRegularityHelper.Min(outputHandle) + 65)).ToString();
        }

        public Matrices()
        {
            for (var matrixNumber = AssignerRegularityHelper.Min(outputHandle); matrixNumber <= AssignerRegularityHelper.Max(outputHandle); ++matrixNumber)
            {
                matrices[matrixNumber - AssignerRegularityHelper.Min(outputHandle)] = new Matrix(outputHandle, matrixNumber, this);
            }

            for (var pathNumber = AssignerRegularityHelper.Min(cancelSet); pathNumber <= AssignerRegularityHelper.Max(cancelSet); ++pathNumber)
            {
                freePaths.Add(global::AudioServer.DiskLoader.IncreaseProject.ConnectPath(cancelSet, pathNumber));
            }

            // SaveDisk reads selectionStack and iterates the matrices, so both must be set up
            // before that call.
            selectionStack = global::AudioServer.ProcessProvider.CheckComponent.CleanAspect(cancelSet);
            SaveDisk();

            Singleton<Project>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4);
            Singleton<Project>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type>{typeof(Memento)});

            RegisterCommands();
        }

        /// <summary>
        /// No range check is made, so a number outside Min to Max throws IndexOutOfRangeException.
        /// </summary>
        public Matrix BuildForm(int matrixIndex)
        {
            // Takes the matrix number, as the constructor stores matrix N at N minus Min.
            return matrices[matrixIndex - AssignerRegularityHelper.Min(outputHandle)];
        }

        public const AssignerRegularity outputHandle = AssignerRegularity.PerMatrix;
        public const AssignerRegularity cancelSet = AssignerRegularity.PerMatrixChan;

        /// <summary>
        /// Returns null either when the pool is empty or when the path rejects Mono format; the
        /// path taken is whichever the HashSet yields first.
        /// </summary>
        public PathFormatter OrderNetwork()
        {
            var child = (PathFormatter)null;
            lock (pathLock)
            {
                if (freePaths.Count > 0)
                {
                    child = freePaths.First();
                    freePaths.Remove(child);

                }
            }
            // Formatting is done outside the lock so other threads can use the pool meanwhile; the
            // path is already removed, so no one else can take it.
            if (child != null)
            {
                child.CopyAssembly(StandardFormats.MonoFormat);
                if (child.SearchDatabase() == null)
                {
                    idInitialized.TraceEvent(TraceEventType.Error, 0, "Failed to set Mono format for {0}", child);
                    // The rejected path goes back to the pool rather than being lost.
                    EditNetwork(child);
                    child = null;
                }
            }

            return child;
        }

        /// <summary>
        /// Clears the path's format before returning it; as the pool is a set, returning a path
        /// that is already free changes nothing.
        /// </summary>
        public void EditNetwork(PathFormatter path)
        {
            path.CopyAssembly(null);
            lock (pathLock)
            {
                freePaths.Add(path);
            }
        }

        /// <summary>
        /// Returns false when the path was not in the pool, for example because it is already
        /// borrowed.
        /// </summary>
        public bool CleanRegistry(PathFormatter path)
        {
            lock (pathLock)
            {
                return freePaths.Remove(path);
            }
        }

        public const int namesEnabled = 1;
        public const int valuesInitialized = 1;

        /// <summary>
        /// Numbers every matrix channel path 1, 2, 3 and so on in matrix order, then writes the
        /// table back; if matrix A has two paths and B three, A's get 1 and 2 and B's get 3, 4 and
        /// 5.
        /// </summary>
        public void SaveDisk()
        {
            var shared = selectionStack.ClearView();
            foreach (var prepareList in matrices
                .SelectMany(matrix => matrix.FreeTextFile)
                .Select((path, index) => new ConfigInfo<PathFormatter, int>(path, index + 1)))
            {
                shared[prepareList.MatrixChan.IncreaseServer] = prepareList.DesiredDisplayNum;
            }

            selectionStack.IncreasePlugin(shared);
        }

        /// <summary>
        /// Yields, for each matrix, the total outputs of the matrices before it; with output counts
        /// 4, 2 and 3 this gives 0, 4 and 6.
        /// </summary>
        private IEnumerable<int> GetOutputOffsets()
        {
            var outputOffset = 0;
            foreach (var matrix in matrices)
            {
                yield return outputOffset;
                outputOffset += matrix.RemoveDisk;
            }
        }

        /// <summary>
        /// Turns a 1-based output number across all matrices into a 1-based matrix position and an
        /// output within it. With offsets 0, 4, 6 and output 5, the offsets below 5 are 0 and 4, so
        /// the result is matrix 2, output 1. A matrix with no outputs repeats the previous offset
        /// and is stepped over. An output number of zero or less leaves nothing for Last, which
        /// throws InvalidOperationException.
        /// </summary>
        public void DisposeAddin(int outputNumber, out int matrixNumber, out int matrixOutput)
        {
            var prev = GetOutputOffsets()
                .Select((offset, index) => new AssemblyResolver<int, int>(offset, index + 1))
                .TakeWhile(_ => _.curPreviousOutputs < outputNumber)
                .Last();

            matrixNumber = prev.matrixNum;
            matrixOutput = outputNumber - prev.curPreviousOutputs;
        }


        string IProjectItem.Name()
        {
            return "Matrices";
        }

        string IProjectItem.FileName()
        {
            return "Matrices";
        }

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
            return matrices.Any(_ => _.UnregisterDrive);
        }

        /// <summary>
        /// The lock keeps the snapshots consistent with the path pool while they are taken.
        /// </summary>
        void IProjectItem.Save(out ProjectItemMemento memento)
        {
            lock (pathLock)
            {
                var innerMem = new Memento(matrices.Select(_ => _.SplitReference).ToArray());
                IProjectItem iPI = this;
                memento = new ProjectItemMemento(innerMem, iPI.Name(), iPI.FileName(),
                    iPI.DataMajorVersion(), iPI.DataMinorVersion(), iPI.UnsavedData());
            }
        }

        void IProjectItem.ClearUnsavedDataFlag()
        {
            foreach (var matrix in matrices)
            {
                matrix.DisableAddin();
            }
        }

        void IProjectItem.Load(ProjectItemMemento memento)
        {
            if (memento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }

            var lut = memento.Memento as Memento;
            if (lut == null)
            {
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", memento.Memento.GetType(), typeof(Memento)));
            }

            Matrix.Snapshot[] arr = lut.Snapshots;
            if (arr.Length != matrices.Length)
            {
                throw new InvalidOperationException(string.Format("Project memento has {0} Matrices but expected {1}.", arr.Length, matrices.Length));
            }

            // Every matrix is first reset to zero outputs before any snapshot is applied.
            foreach (var matrix in matrices)
            {
                matrix.LoadPage(0);
            }

            // Snapshots are paired with matrices by position, which the length check above
            // guarantees line up one to one.
            foreach (var pair in matrices.Zip(arr, (matrix, snapshot) => new ClientProvider<Matrix, Matrix.Snapshot>(matrix, snapshot)))
            {
                if (!pair.curMatrix.AttachIcon(pair.curSnapshot))
                {
                    throw new InvalidOperationException("Failed to load matrix snapshot.");
                }
            }
        }

        void IProjectItem.WaitForLoadCompletion()
        {
        }

        void IProjectItem.Clear()
        {
            foreach (var matrix in matrices)
            {
                // Reset the dimensions
                matrix.ToggleStream(0);
                // Inputs are reset first, then outputs, the same order SETSize uses.
                matrix.LoadPage(0);
            }
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        /// <summary>
        /// Accepts any version up to the current major version, including zero and negative values.
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int version)
        {
            return version <= ((IProjectItem)this).DataMajorVersion();
        }

        // Show information about matrices and their states
        // For diagnostics and testing at the moment
        private void ShowMatrix()
        {
            int matrixNumber;
            Singleton<Interp>.Instance.GetInt(out matrixNumber);
            // The same bounds check is used in SetMatrixSize, so the user number is turned into an
            // array index the same way as in BuildForm.
            var matOffset = matrixNumber - AssignerRegularityHelper.Min(outputHandle);
            if (matOffset < 0 || matOffset >= matrices.Count())
            {
                Console.WriteLine("Matrix {0} not valid. Valid range is {1} to {2}", matrixNumber, AssignerRegularityHelper.Min(outputHandle), AssignerRegularityHelper.Max(outputHandle));
            }
            else
            {
                var mat = matrices[matOffset];
                Console.WriteLine("Matrix {0} is currently {1}x{2} (input x output)", matrixNumber, mat.nextWindow, mat.RemoveDisk);
                Console.WriteLine("Matrix Channels are:");
                foreach (var _ in mat.FreeTextFile)
                    Console.WriteLine(" {0}", _);
            }
        }
        // Try to set the input and output size - may fail if not enough IO is available
        private void SetMatrixSize()
        {
            // Arguments are read from the interpreter in the order given in the SETSize help text:
            // matrix, inputs, outputs.
            int matrixNumber;
            Singleton<Interp>.Instance.GetInt(out matrixNumber);
            int inputs;
            Singleton<Interp>.Instance.GetInt(out inputs);
            int outputs;
            Singleton<Interp>.Instance.GetInt(out outputs);
            var matOffset = matrixNumber - AssignerRegularityHelper.Min(outputHandle);
            if (matOffset < 0 || matOffset >= matrices.Count())
            {
                Console.WriteLine("Matrix {0} not valid. Valid range is {1} to {2}", matrixNumber, AssignerRegularityHelper.Min(outputHandle), AssignerRegularityHelper.Max(outputHandle));
            }
            else if (inputs < 0 || inputs > 32)
            {
                Console.WriteLine("{0} input(s) not valid.  Valid range is {1} to {2}", inputs, 0, 32);
            }
            else if (outputs < 0)
            {
                Console.WriteLine("{0} outputs not valid.  Must be >= 0", outputs);
            }
            else
            {
                var mat = matrices[matOffset];
                mat.ToggleStream(inputs);
                mat.LoadPage(outputs);
                // Requested and achieved sizes are both printed because the matrix may settle on a
                // smaller size than asked.
                Console.WriteLine("Attempted to set Inputs x Outputs to {0}x{1}, achieved {2}x{3}",
                    inputs, outputs, mat.nextWindow, mat.RemoveDisk);
            }
        }


        // Register the matrix diagnostic commands
        private void RegisterCommands()
        {
            var mat = new CmdLevel("MATRix", "Matrix diagnostics");
            mat.AddCmd(new Cmd("SHOW", "<Matrix> Shows the information held for specified matrix", ShowMatrix));
            mat.AddCmd(new Cmd("SETSize", "<Matrix> <Inputs> <Outputs> Sets Matrix to be size (Inputs x Outputs)", SetMatrixSize));
            Singleton<Interp>.Instance.AddCmd(mat);
        }
    }
}
