/*
 * Builds a square grid of selectors with one row per leg label, where each cell pairs a reference
 * leg (the row) with a measurement leg (the column). Leg labels and the active reference and
 * measurement indices arrive through three assigner controls created in LoadInScope. A label
 * change rebuilds every row on the dispatcher, while an index change only refreshes which cell is
 * marked. Clicking a cell passes from the cell to its row to SelectInMatrix, which sends both
 * indices out through the assigners instead of setting local state, so the highlight moves only
 * when the assigners report the new values back through DisplayChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AttachedCommandBehavior;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools.TransferFunctionAnalyser
{
	public class TfAnalyserSourcePairMatrixViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		#region Private Member

		/// <summary>
		/// Row index of the marked cell; it starts at 0 and is changed only by
		/// ActiveRefChannel_Changed.
		/// </summary>
		private int _activeRef;
		/// <summary>
		/// Column index of the marked cell; it starts at 0 and is changed only by
		/// ActiveMeasChannel_Changed.
		/// </summary>
		private int _activeMeas;
		private EventAssignerControl _activeRefChannelAssigner;
		private EventAssignerControl _activeMeasChannelAssigner;
		private EventAssignerControl _legLabelsAssigner;
		private readonly ObservableCollection<TfAnalyserSourcePairRowViewModel> _rows = new ObservableCollection<TfAnalyserSourcePairRowViewModel>();
		private readonly ReadOnlyObservableCollection<TfAnalyserSourcePairRowViewModel> _readOnlyRows;
		private List<string> _legLabels;
		private bool _showMatrix;
		private ICommand _showMatrixCmd;

		#endregion

		#region Construction

		public TfAnalyserSourcePairMatrixViewModel()
		{
			// The read-only wrapper tracks _rows, so later Clear and Add calls show up in Rows
			// without letting the view change the collection.
			_readOnlyRows = new ReadOnlyObservableCollection<TfAnalyserSourcePairRowViewModel>(_rows);
			CreateShowMatrixCmd();
			// _legLabels is still null here, so the queued GenerateMatrix returns without building
			// rows; rows appear only once labels arrive.
			RegenerateMatrix();
		}

		#endregion

		#region ViewModel

		public ReadOnlyObservableCollection<TfAnalyserSourcePairRowViewModel> Rows
		{
			get { return _readOnlyRows; }
		}

		public List<string> LegLabels
		{
			get { return _legLabels; }
			set
			{
				// This compares references, so a new list with the same contents still triggers a
				// rebuild, but editing the current list in place does not.
				if (_legLabels != value)
				{
					_legLabels = value;
					OnPropertyChanged("LegLabels");
					RegenerateMatrix();
				}
			}
		}

		public bool ShowMatrix
		{
			get { return _showMatrix; }
			set
			{
				if (_showMatrix != value)
				{
					_showMatrix = value;
					OnPropertyChanged("ShowMatrix");
				}
			}
		}

		public ICommand ToggleShowMatrixCmd
		{
			get { return _showMatrixCmd; }
			private set { _showMatrixCmd = value; }
		}

		#endregion

		#region Private Methods

		private void CreateShowMatrixCmd()
		{
			ToggleShowMatrixCmd = new SimpleCommand
			{
				ExecuteDelegate = ToggleShowMatrixCommand
			};
		}

		private void RegenerateMatrix()
		{
			// The rebuild is queued on the application dispatcher at Render priority rather than
			// run inline, so it reads whatever _legLabels holds when it finally runs.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, (System.Action)GenerateMatrix);
		}

		private void RefreshSelectionState()
		{
			foreach (var row in _rows)
			{
				// Only the row whose index equals _activeRef gets a column to mark, and every
				// other row gets null so all of its cells clear; for example, ref 1 and meas 2
				// marks cell 2 of row 1 only.
				int? rowSelectedIndex = row.Index == _activeRef ? _activeMeas : (int?) null;
				row.RefreshSelectionStates(rowSelectedIndex);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The assigner fields are null until LoadInScope runs, so calling this earlier throws. The
		/// local highlight does not change here and follows only when the handlers below receive
		/// the echoed values.
		/// </summary>
		public void SelectInMatrix(int referenceLegIndex, int measurementLegIndex)
		{
			_activeRefChannelAssigner.Send(new RealValueEventArgs(referenceLegIndex));
			_activeMeasChannelAssigner.Send(new RealValueEventArgs(measurementLegIndex));
		}

		#endregion

		#region Private Event Handler

		private void LegLabels_Changed(object _, ValueEventArgs e)
		{
			// Values of any other argument type are ignored.
			var valueEventArgs = e as StringListValueEventArgs;
			if (valueEventArgs == null)
			{
				return;
			}

			LegLabels = valueEventArgs.StringListValue;
		}

		private void ActiveRefChannel_Changed(object _, ValueEventArgs e)
		{
			var valueEventArgs = e as RealValueEventArgs;
			// An unchanged index returns early so the rows are not refreshed for nothing.
			if (valueEventArgs == null || _activeRef == valueEventArgs.RealValueAsInt)
			{
				return;
			}

			_activeRef = valueEventArgs.RealValueAsInt;
			RefreshSelectionState();
		}

		private void ActiveMeasChannel_Changed(object _, ValueEventArgs e)
		{
			var valueEventArgs = e as RealValueEventArgs;
			if (valueEventArgs == null || _activeMeas == valueEventArgs.RealValueAsInt)
			{
				return;
			}

			_activeMeas = valueEventArgs.RealValueAsInt;
			RefreshSelectionState();
		}

		#endregion

		#region ILoadsInAssignerScope Member

		public void LoadInScope(AssignerScope assignerScope)
		{
			AssignerScope matrixAssignerScope = assignerScope.Extend("InputSelect.");

			// The null checks make repeated calls keep the first controls and stop handlers from
			// being subscribed twice, so the scope of any later call has no effect.
			if (_legLabelsAssigner == null)
			{
				_legLabelsAssigner = new EventAssignerControl(matrixAssignerScope.NamePrefix + "LegLabels", matrixAssignerScope.Regularity, matrixAssignerScope.Regular, matrixAssignerScope.Index);
				_legLabelsAssigner.DisplayChanged += LegLabels_Changed;
			}

			if (_activeRefChannelAssigner == null)
			{
				_activeRefChannelAssigner = new EventAssignerControl(matrixAssignerScope.NamePrefix + "RefSource", matrixAssignerScope.Regularity, matrixAssignerScope.Regular, matrixAssignerScope.Index);
				_activeRefChannelAssigner.DisplayChanged += ActiveRefChannel_Changed;
			}

			if (_activeMeasChannelAssigner == null)
			{
				_activeMeasChannelAssigner = new EventAssignerControl(matrixAssignerScope.NamePrefix + "MeasSource", matrixAssignerScope.Regularity, matrixAssignerScope.Regular, matrixAssignerScope.Index);
				_activeMeasChannelAssigner.DisplayChanged += ActiveMeasChannel_Changed;
			}
		}

		#endregion

		#region Private Command Handler

		private void ToggleShowMatrixCommand(object _)
		{
			ShowMatrix = !ShowMatrix;
		}

		#endregion

		#region Private Matrix Generation

		private void GenerateMatrix()
		{
			if (_legLabels == null)
			{
				return;
			}

			// Rows are rebuilt from scratch; n labels give n rows of n cells, so 3 labels give 9
			// cells, 3 of them on the unselectable diagonal.
			_rows.Clear();

			int numLegs = _legLabels.Count;
			for (int i = 0; i < numLegs; i++)
			{
				_rows.Add(new TfAnalyserSourcePairRowViewModel(i, this, numLegs));
			}

			// New cells start unselected, so the current indices must be applied again.
			RefreshSelectionState();
		}

		#endregion
	}

	public class TfAnalyserSourcePairRowViewModel
	{
		private readonly TfAnalyserSourcePairMatrixViewModel _matrixVm;
		private readonly int _index;
		private ReadOnlyObservableCollection<TfAnalyserSourcePairSelectionViewModel> _selectors;

		public TfAnalyserSourcePairRowViewModel(int index, TfAnalyserSourcePairMatrixViewModel matrixVm, int numInputs)
		{
			_index = index;
			_matrixVm = matrixVm;
			InitSelectors(numInputs);
		}

		public int Index
		{
			get { return _index; }
		}

		public ReadOnlyObservableCollection<TfAnalyserSourcePairSelectionViewModel> Selectors
		{
			get { return _selectors; }
			private set { _selectors = value; }
		}

		public void SelectInRow(int colIndex)
		{
			_matrixVm.SelectInMatrix(Index, colIndex);
		}

		public void RefreshSelectionStates(int? selectedIndex = null)
		{
			foreach (var vm in Selectors)
			{
				// The nullable comparison matches no cell when selectedIndex is null, so at most
				// one cell per row ends up selected.
				vm.IsSelected = (vm.Index == selectedIndex);
			}
		}

		private void InitSelectors(int numInputs)
		{
			// Creates one cell for each column from 0 to numInputs - 1; a count of 0 leaves the
			// row empty.
			Selectors = new ReadOnlyObservableCollection<TfAnalyserSourcePairSelectionViewModel>(new ObservableCollection<TfAnalyserSourcePairSelectionViewModel>(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, numInputs), CreateSelectionViewModel)));
		}

		private TfAnalyserSourcePairSelectionViewModel CreateSelectionViewModel(int colIndex)
		{
			// The diagonal cell is flagged unselectable because it would pair a leg with itself.
			return new TfAnalyserSourcePairSelectionViewModel(this, colIndex)
			{
				IsSelectable = colIndex != Index
			};
		}
	}

	public class TfAnalyserSourcePairSelectionViewModel: UIFramework.ViewModel
	{
		private readonly TfAnalyserSourcePairRowViewModel _rowViewModel;
		private readonly int _index;
		private bool _isSelectable;
		private bool _isSelected;

		public TfAnalyserSourcePairSelectionViewModel(TfAnalyserSourcePairRowViewModel row, int index)
		{
			_rowViewModel = row;
			_index = index;
			CreateSelectCmd();
		}

		public int Index
		{
			get { return _index; }
		}

		public ICommand SelectCmd
		{
			get; private set;
		}

		public bool IsSelectable
		{
			get { return _isSelectable; }
			set
			{
				if (_isSelectable != value)
				{
					_isSelectable = value;
					OnPropertyChanged("IsSelectable");
				}
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		private void CreateSelectCmd()
		{
			SelectCmd = new SimpleCommand
			{
				ExecuteDelegate = HandleSelectCmdExecuted
			};
		}

		private void HandleSelectCmdExecuted(object _)
		{
			// Only the column is passed up; the row adds its own index as the reference leg.
			_rowViewModel.SelectInRow(Index);
		}
	}
}
