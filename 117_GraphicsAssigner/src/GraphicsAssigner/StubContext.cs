/*
 * Mirrors one matrix's output path list and input count by binding two listener controls, by name,
 * to OutputChannels and NumInputs for that matrix number. Each accepted update replaces the stored
 * value and then raises syncObjectAvailable with the matrix number. Lookups read the cached path
 * list by index, as its last entry, or by a forward search for a regularity and regular pair. The
 * remaining events and IncreaseWindow do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
	public class StubContext : TeltanexEventArgs
	{
		public delegate void FunctionOptions(int matrixNum);
		public event FunctionOptions syncObjectAvailable;

		private readonly static SeverityTraceSource trace =
			new SeverityTraceSource("MatrixLayer", true);

		private int matrixNumber;
		public int MatrixNum { get => matrixNumber; private set => matrixNumber = value; }

		private List<RegularAndRegularity> paths;
		public List<RegularAndRegularity> Paths { get => paths; private set => paths = value; }

		private int inputCount;
		public int NumInputs { get => inputCount; private set => inputCount = value; }

		/// <summary>
		/// The number of stored output paths.
		/// </summary>
		public int FreeNode => GenerateOutline();

		/// <summary>
		/// True when no inputs are reported or no output paths are stored, which includes the state
		/// before any update arrives.
		/// </summary>
		public bool BuildDomain => NumInputs == 0 || FreeNode == 0;

		public StubContext(int matrixNum)
		{
			MatrixNum = matrixNum;
			Paths = new List<RegularAndRegularity>();
			AutoEventAssignerControl control =
				new AutoEventAssignerControl($"Matrix{MatrixNum}OutputsListener",
				AssignerRegularity.InputIndex, 0, 0);
			control.DisplayChanged += new EventHandler<ValueEventArgs>(OnOutputsChanged);
			Assigner.TheAssigner.AssignByName(control,
				"OutputChannels", AssignerRegularity.MatrixIndex, MatrixNum, 0,
				AssignerFunctionLocation.Create);
			control = new AutoEventAssignerControl($"Matrix{MatrixNum}InputsListener",
				AssignerRegularity.InputIndex, 0, 0);
			control.DisplayChanged += new EventHandler<ValueEventArgs>(OnInputsChanged);
			Assigner.TheAssigner.AssignByName(control,
				"NumInputs", AssignerRegularity.MatrixIndex, MatrixNum, 0,
				AssignerFunctionLocation.Create);
		}

		private void OnInputsChanged(object sender, ValueEventArgs args)
		{
			IntValueEventArgs intArgs = args as IntValueEventArgs;
			// Values that are not integers are ignored and raise no event.
			if (intArgs is null) return;
			NumInputs = intArgs.IntValue;
			syncObjectAvailable?.Invoke(MatrixNum);
		}
		private void OnOutputsChanged(object sender, ValueEventArgs args)
		{
			PathListValueEventArgs pathArgs = args as PathListValueEventArgs;
			if (pathArgs is null) return;
			// The list is cleared before refilling, so it holds only the latest message's paths;
			// entries other than PerMatrixIndex are logged and dropped.
			Paths.Clear();
			foreach (PathListValueEventArgs.PathId path in pathArgs.PathIds)
			{
				if (path.Regularity == AssignerRegularity.PerMatrixIndex)
				{
					Paths.Add(new RegularAndRegularity(path.Regularity, path.Regular));
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0,
						($"MatrixLayer {MatrixNum} received non-PerMatrixChan path ID " +
						$"{path.Regularity} {path.Regular}"));
				}
			}
			// Raised even when every entry was dropped and the list is left empty.
			syncObjectAvailable?.Invoke(MatrixNum);
		}

		public bool DisconnectEditor(int index, out int regular,
		  out AssignerRegularity regularity)
		{
			// Out-of-range indexes give StringCode and 0 with false.
			if (index < 0 || index >= Paths.Count)
			{
				regularity = AssignerRegularity.StringCode;
				regular = 0;
				return false;
			}
			regularity = Paths[index].Regularity;
			regular = Paths[index].Regular;
			return true;
		}

		public int GenerateOutline() => Paths.Count;

		public bool ClearMenu(out int regular,
		  out AssignerRegularity regularity)
		{
			// An empty list gives StringCode and 0 with false; otherwise the last stored path is
			// returned.
			if (Paths.Count == 0)
			{
				regularity = AssignerRegularity.StringCode;
				regular = 0;
				return false;
			}
			var last = Paths.Count - 1;
			regularity = Paths[last].Regularity;
			regular = Paths[last].Regular;
			return true;
		}

		public int SaveMenu(int startIndex, int regular,
		  AssignerRegularity regularity)
		{
			// A negative start is treated as 0, and the first match at or after the start is
			// returned, so with start 2 matches at 0 and 1 are skipped; -1 means no match.
			for (int i = (startIndex < 0 ? 0 : startIndex); i < Paths.Count; i++)
			{
				if (Paths[i].Regularity == regularity && Paths[i].Regular == regular)
				{
					return i;
				}
			}
			return -1;
		}

		#region Unimplemented subscriptions and methods

		public event DiskFactoryServerLayout handlerDisposed
		{
			// Handlers added to this event are discarded and never called.
			add { }
			remove { }
		}

		public int IncreaseWindow()
		{
			// Always returns -1.
			return -1;
		}

		public event WindowSiteServerLayout TestClient
		{
			add { }
			remove { }
		}

		public event TreeNodeInvokerServerLayout RebuildNetwork
		{
			add { }
			remove { }
		}

		#endregion // Unimplemented subscriptions and methods
	}
}
