using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner {
	/// <summary>
	/// Represents all the data for one matrix page, and expects that the same assigner control world that created
	/// this object will be the only one to send it events.
	/// </summary>
	public class MenuEventArgs : FileEventArgs {
		/// <summary>
		/// Receives the number of the matrix that changed.
		/// </summary>
		public delegate void DomainSet(int matrixNum);

		/// <summary>
		/// Object fires when it is pertinently updated.
		/// Fires cautiously - when in doubt, it may well fire.
		/// All callbacks take one argument, the matrix number on which change occurred.
		/// </summary>
		public event DomainSet sessionPosition;

		private static readonly SeverityTraceSource MatrixTraceSource = new SeverityTraceSource("MatrixLayer", true);

		/// <summary>
		/// Constructor
		/// @param matrixNum the assigner control number of our matrix
		/// </summary>
		/// <param name="matrixNum"></param>
		public MenuEventArgs(int matrixNum) {
			MatrixNum = matrixNum;
			Paths = new List<RegularAndRegularity>();
			var outputsListener =
				new AutoEventAssignerControl(
					String.Format("Matrix{0}OutputsListener", MatrixNum), AssignerRegularity.MatrixProviderNum,
					0, 0);
			outputsListener.DisplayChanged += OnOutputChannelsChanged;
			Assigner.TheAssigner.AssignByName(outputsListener, "OutputChannels", AssignerRegularity.AssignMatrix,
			                                  MatrixNum, 0, AssignerFunctionLocation.Both);
			
			var inputsListener =
				new AutoEventAssignerControl(
					String.Format("Matrix{0}InputsListener", MatrixNum), AssignerRegularity.MatrixProviderNum,
					0, 0);
			inputsListener.DisplayChanged += OnNumInputsChanged;
			Assigner.TheAssigner.AssignByName(inputsListener, "NumInputs", AssignerRegularity.AssignMatrix,
			                                  MatrixNum, 0, AssignerFunctionLocation.Both);
		}

		public int MatrixNum { get; private set; }

		public List<RegularAndRegularity> Paths { get; private set; }

		public int NumInputs { get; private set; }

		/// <summary>
		/// Returns the number of paths currently held for this matrix.
		/// </summary>
		public int ChangeDrive {
			get { return ExtractPartition(); }
		}

		/// <summary>
		/// Returns true if this should be a blank or empty index station.
		/// </summary>
		public bool SplitControl {
			// An empty page shows when either the input count or the path count is zero.
			get { return NumInputs == 0 || ChangeDrive == 0; }
		}

		/// <summary>
		/// Callback from the AssignerControlProvider that knows NumInputs for this matrix.
		/// </summary>
		/// <param name="sender">Should be an AutoEventAssignerControl.</param>
		/// <param name="e"></param>
		private void OnNumInputsChanged(object sender, ValueEventArgs e) {
			var messageNowPlaying = e as IntValueEventArgs;
			if (messageNowPlaying == null)
				return;
			// Handlers fire even when the value is unchanged.
			NumInputs = messageNowPlaying.IntValue;
			if (sessionPosition != null)
				sessionPosition(MatrixNum);
		}

		/// <summary>
		/// Callback from the AssignerControlProvider with the output channels of this matrix.
		/// </summary>
		/// <param name="sender">Should be an AutoEventAssignerControl.</param>
		/// <param name="e"></param>
		private void OnOutputChannelsChanged(object sender, ValueEventArgs e) {
			// Events of any other type are ignored and leave Paths as it was.
			var messagePlaybackControlState = e as PathListValueEventArgs;
			if (messagePlaybackControlState == null)
				return;
			// Replaces the whole list with each update. Only PerMatrixChan IDs are kept, and any
			// others are traced and dropped.
			Paths.Clear();
			foreach (PathListValueEventArgs.PathId pathId in messagePlaybackControlState.PathIds) {
				if (pathId.Regularity != AssignerRegularity.PerMatrixChan)
					MatrixTraceSource.TraceEvent(TraceEventType.Error, 0,
					                           "MatrixLayer {0} received non-PerMatrixChan path ID {1} {2}", MatrixNum,
					                           pathId.Regularity, pathId.Regular);
				else
					Paths.Add(new RegularAndRegularity(pathId.Regularity, pathId.Regular));
			}
			if (sessionPosition != null)
				sessionPosition(MatrixNum);
		}


		/// <summary>
		/// Implements {@link AssignableFunctionProvider#LookUpPathBuffer}
		/// </summary>
		/// <param name="position"></param>
		/// <param name="regularity"></param>
		/// <param name="input"></param>
		/// <returns></returns>
		public bool HideMemory(int position, out int input, out AssignerRegularity regularity) {
			// Deprecated function - should not be used for per-matrix connections
			if (position < 0 || position >= Paths.Count) {
				regularity = 0;
				input = 0;
				return false;
			}
			regularity = Paths[position].Regularity;
			input = Paths[position].Regular;
			return true;
		}

		/// <returns>the highest index number of control path programmed for this video matrix y destination</returns>
		public int ExtractPartition() {
			// Deprecated function - CAN anyone use this correctly?
			return Paths.Count;
		}

		public bool SearchPath(out int track, out AssignerRegularity regularity) {
			// Deprecated function - should not be used for per-matrix connections
			// not supported for most types, such as perind
			// Return everything, not resolved by topolgy - caller for pane re-org should resolve
			if (Paths.Count == 0) {
				regularity = 0;
				track = 0;
				return false;
			}
			int pos = Paths.Count - 1;
			regularity = Paths[pos].Regularity;
			track = Paths[pos].Regular;

			return true;
		}

		public int ShowDockingPane(int min, int track, AssignerRegularity regularity) {
			// Deprecated - should not be used for per-matrix connections
			if (min < 0)
				min = 0;
			for (int i = min; i < Paths.Count; ++i) {
				if (Paths[i].Regularity == regularity && Paths[i].Regular == track)
					return i;
			}
			return -1;
		}

		public event DatabaseContext previousUserData {
			add { }
			remove { }
		}

		public int ClearTextFile() {
			// Legacy for gpi - don't fill
			return -1;
		}

		public event QueueFactory ResolveConfig {
			add { }
			remove { }
		}

		public event FileInvoker ShowStub {
			add { }
			remove { }
		}
	}
}
