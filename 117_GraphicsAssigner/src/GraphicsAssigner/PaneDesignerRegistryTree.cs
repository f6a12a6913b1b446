/*
 * Tracks one matrix's output paths and input count by binding two listener controls to its
 * OutputChannels and NumInputs functions. Each update replaces the stored state and raises
 * userDataCollection with the matrix number. Only PerMatrixChan entries are kept as output paths.
 * The query methods read that list by position: lookup by index, the last entry, and a forward
 * search for a given path.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace GraphicsAssigner
{
	public class PaneDesignerRegistryTree : DomainStreamRegistryTree
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("MatrixLayer");

		public delegate void FormSetRegistryTree(int matrixNum);

		public event FormSetRegistryTree userDataCollection;

		private int matrixNum;

		private List<RegularAndRegularity> paths;

		private int numInputs;

		public int MatrixNum
		{
			get { return matrixNum; }
			private set { matrixNum = value; }
		}

		public List<RegularAndRegularity> Paths
		{
			get { return paths; }
			private set { paths = value; }
		}

		public int NumInputs
		{
			get { return numInputs; }
			private set { numInputs = value; }
		}

		/// <summary>
		/// Same as AllocateNode: the number of stored output paths.
		/// </summary>
		public int RegisterSymbol
		{
			get { return AllocateNode(); }
		}

		/// <summary>
		/// True when the matrix has no inputs or no kept output paths.
		/// </summary>
		public bool UpdateStream
		{
			get { return NumInputs == 0 || RegisterSymbol == 0; }
		}

		public PaneDesignerRegistryTree(int matrixNum)
		{
			MatrixNum = matrixNum;
			Paths = new List<RegularAndRegularity>();
			var listener = new AutoEventAssignerControl("Matrix" + MatrixNum + "OutputsListener",
				AssignerRegularity.PerMatrixPaths,
				0, 0);
			listener.DisplayChanged += OnOutputChannelsChanged;
			Assigner.TheAssigner.AssignByName(listener, "OutputChannels", AssignerRegularity.PerMatrix, MatrixNum, 0,
				AssignerFunctionLocation.MatrixControl);
			listener = new AutoEventAssignerControl("Matrix" + MatrixNum + "InputsListener", AssignerRegularity.PerMatrixPaths,
				0, 0);
			listener.DisplayChanged += OnNumInputsChanged;
			Assigner.TheAssigner.AssignByName(listener, "NumInputs", AssignerRegularity.PerMatrix, MatrixNum, 0,
				AssignerFunctionLocation.MatrixControl);
		}

		private void OnNumInputsChanged(object sender, ValueEventArgs e)
		{
			var args = e as IntValueEventArgs;
			if (args == null) return;
			NumInputs = args.IntValue;
			// The handler is copied so that an unsubscribe between the null check and the call
			// cannot lead to a call on null.
			var handler = userDataCollection;
			if (handler != null) handler(MatrixNum);
		}

		private void OnOutputChannelsChanged(object sender, ValueEventArgs e)
		{
			var args = e as PathListValueEventArgs;
			if (args == null) return;

			// The list is rebuilt in place, so the list object seen through Paths changes too. The
			// event is raised even when nothing is kept.
			Paths.Clear();
			foreach (var pathId in args.PathIds)
			{
				// Positions close up over dropped entries. From PerMatrixChan 3, another kind,
				// then PerMatrixChan 5, Paths holds 3 and 5, and index 1 gives 5.
				if (pathId.Regularity == AssignerRegularity.PerMatrixChan)
				{
					Paths.Add(new RegularAndRegularity(pathId.Regularity, pathId.Regular));
				}
				else
				{
					Log.TraceEvent(TraceEventType.Error, 0,
						"MatrixLayer {0} received non-PerMatrixChan path ID {1} {2}", MatrixNum, pathId.Regularity,
						pathId.Regular);
				}
			}

			var handler = userDataCollection;
			if (handler != null) handler(MatrixNum);
		}

		/// <summary>
		/// Out-of-range indices, negative ones included, return false with Unknown and 0.
		/// </summary>
		public bool PublishDockingPane(int index, out int regular, out AssignerRegularity regularity)
		{
			if (index < 0 || index >= Paths.Count)
			{
				regularity = AssignerRegularity.Unknown;
				regular = 0;
				return false;
			}
			regularity = Paths[index].Regularity;
			regular = Paths[index].Regular;
			return true;
		}

		public int AllocateNode()
		{
			return Paths.Count;
		}

		/// <summary>
		/// Reads the last kept path. An empty list returns false with Unknown and 0.
		/// </summary>
		public bool FormatQueue(out int regular, out AssignerRegularity regularity)
		{
			if (Paths.Count == 0)
			{
				regularity = AssignerRegularity.Unknown;
				regular = 0;
				return false;
			}
			int last = Paths.Count - 1;
			regularity = Paths[last].Regularity;
			regular = Paths[last].Regular;
			return true;
		}

		/// <summary>
		/// A negative start is treated as 0. Passing a previous result plus one finds the next
		/// equal entry, and -1 means there are none from there on.
		/// </summary>
		public int DetachBuilder(int startIndex, int regular, AssignerRegularity regularity)
		{
			var index = startIndex < 0 ? 0 : startIndex;
			while (index < Paths.Count)
			{
				if (Paths[index].Regularity == regularity && Paths[index].Regular == regular) return index;
				++index;
			}

			return -1;
		}

		public event ConfigAttributeRegistryTree categoryEnabled
		{
			add { }
			remove { }
		}

		public int SearchConfig()
		{
			return -1;
		}

		public event ActivatorSerializerRegistryTree RemoveResource
		{
			add { }
			remove { }
		}

		public event ComponentConverterRegistryTree TestMethod
		{
			add { }
			remove { }
		}
	}
}
