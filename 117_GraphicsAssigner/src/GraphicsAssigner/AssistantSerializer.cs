using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// Wrapper for SelectedBlock Assignment based on the PathList RemoteControl. For each
	/// element of the PathList a selected block assigner is created and referenced via
	/// a special assigner. Therefore, at any time maximal 12 DN can be
	/// monitored by displays and controls.
	/// </summary>
	public class AssistantSerializer : FileEventArgs
	{
		/// <summary>
		/// Control assigned to the path list function.
		/// </summary>
		private readonly AutoEventAssignerControl control;
		/// <summary>
		/// The wrapped path list.
		/// </summary>
		private FileEventArgs inner;
		/// <summary>
		/// Display number whose path list is currently shown, -1 if none.
		/// </summary>
		private int currentValue;
		/// <summary>
		/// Non public access to the regular path
		/// </summary>
		private int currentRegular;
		/// <summary>
		/// Non public access to the path regularity
		/// </summary>
		private AssignerRegularity currentRegularity;
		/// <summary>
		/// Minimal display number present in the pathlist
		/// </summary>
		private int minId;
		/// <summary>
		/// Maximal display number present in the pathlist
		/// </summary>
		private int maxId;
		/// <summary>
		/// Mapping of the DisplayNumebrs in the path list
		/// to the paths.
		/// </summary>
		private readonly Dictionary<int, RegularAndRegularity> map = new Dictionary<int, RegularAndRegularity>();
		/// <summary>
		/// Event is raised when a new mapping of display numbers and paths is made available
		/// </summary>
		private DatabaseContext pathsChanged;

		/// <summary>
		/// Constructor creares a new instance of a selected block assigner
		/// based on the PathList assigner.
		/// </summary>
		/// <param name="inner">PathList assigner which shall be wrapped by the
		/// SelectedBlockEvent</param>
		public AssistantSerializer(FileEventArgs inner)
		{
			this.inner = inner;
			control = new AutoEventAssignerControl("SpillHelperCtl", AssignerRegularity.Unknown);
			// -1 stands for no display number shown; minId and maxId use -1 for no range.
			currentValue = -1;
			minId = -1;
			maxId = -1;
			control.DisplayChanged += OnDisplayChanged;
			// Changes of the wrapped list are passed on through this wrapper's own event.
			this.inner.previousUserData += OnInnerPathsChanged;
		}

		/// <summary>
		/// Returns the Mapping of DVs to Paths.
		/// </summary>
		public Dictionary<int, RegularAndRegularity> CloseSelection
		{
			// The live dictionary is returned, so callers see later changes and must lock it the
			// same way this class does.
			get { return map; } // write through
		}

		/// <summary>
		/// Current regular.
		/// </summary>
		public int HideXmlFile
		{
			get { return currentRegular; }
		}

		/// <summary>
		/// Current regularity.
		/// </summary>
		public AssignerRegularity RegisterContext
		{
			get { return currentRegularity; }
		}

		/// <summary>
		/// If the PathList changes sets a new state.
		/// </summary>
		/// <param name="sender">Assigner responsible for this event (PathList).</param>
		/// <param name="e">New DisplayEvent value.</param>
		private void OnDisplayChanged(object sender, ValueEventArgs e)
		{
            var pathList = e as PathListValueEventArgs;
			// An empty or null path list leaves the current map and range unchanged.
			if (pathList != null && pathList.PathIds != null && pathList.PathIds.Any())
			{
				int id = currentValue;
				int newMinId = id;
				int newMaxId = id;
				int eventMin, eventMax;
				lock (map)
				{
					map.Clear();
					int count = pathList.PathIds.Count;
					// A single path is not stored; the map stays empty and the range collapses to
					// currentValue.
					if (count > 1)
					{
						for (int i = 0; i < count; i++)
						{
							id++;
							// Ids wrap within a group of 12: reaching a multiple of 12 steps back
							// 12. Example: currentValue 10 with 3 paths gives ids 11, 0, 1, so the
							// stored keys are 11, 0 and 1.
							if ((id % 12) == 0)
							{
								id -= 12;
								newMinId = id;
							}
							else
							{
								newMaxId = id;
							}

							var pathId = pathList.PathIds[i];
							map[id] = new RegularAndRegularity(pathId.Regularity, pathList.PathIds[i].Regular);
						}
					}

					// The reported range is the union of the old and new ranges, so displays that
					// lost a path are refreshed too.
					eventMin = newMinId;
					if ((minId >= 0) && (minId < newMinId))
					{
						eventMin = minId;
					}

					eventMax = newMaxId;
					if (maxId > newMaxId)
					{
						eventMax = maxId;
					}

					minId = newMinId;
					maxId = newMaxId;
				}
				// The handler is copied and raised outside the lock, so a subscriber can call back
				// into this class without deadlock.
				DatabaseContext handler = pathsChanged;
				if (handler != null)
					handler(eventMin, eventMax);
			}
		}

		/// <summary>
		/// Clears the current path list.
		/// </summary>
		private void Clear()
		{
			int tag = -1;
			int tagMax = -1;

			// traverses non-empty to empty
			Assigner.TheAssigner.AssignByName(control, "No Function", AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Local);

			DatabaseContext handler;
			lock (map)
			{
				if (currentValue >= 0)
				{
					currentValue = -1;

					// store border for event
					tag = minId;
					tagMax = maxId;

					minId = -1;
					maxId = -1;
					map.Clear(); // clear last set list
				}
			}
			// Raised only when something was shown; the event carries the saved old range.
			if (tag >= 0)
			{
				handler = pathsChanged;
				if (handler != null)
					handler(tag, tagMax);
			}
		}

		/// <summary>
		/// Sets PathListBlock to a new value.
		/// </summary>
		/// <param name="displayNumber">New PathList value (-1 for empty list).</param>
		public void IncreaseServer(int displayNumber)
		{
			if (displayNumber < 0)
			{
				Clear();
			}
			else
			{
				// Nothing is done for the display already shown or for one already covered by the
				// current map.
				bool covered;
				lock (map)
				{
					covered = map.ContainsKey(displayNumber);
				}
				if ((currentValue != displayNumber) && (!covered) && (inner.HideMemory(displayNumber, out currentRegular, out currentRegularity)))
				{
					currentValue = displayNumber;

					// Only master regularities get a path list; any other clears the display.
					if (AssignerRegularityHelper.IsMasterRegularity(currentRegularity))
					{
                        // sets the PathList control to the PathId of the current value

                        Assigner.TheAssigner.AssignByName(control, "FormatSlaves", currentRegularity,
							currentRegular, 0, AssignerFunctionLocation.Global);
					}
					else
					{
						Clear();
					}
				}
			}
		}

        private void OnInnerPathsChanged(int first, int last)
		{
			DatabaseContext handler = pathsChanged;
			if (handler != null) handler(first, last);
		}

        public bool HideMemory(int displayNumber, out int regular, out AssignerRegularity regularity)
		{
            RegularAndRegularity path;
			lock (map)
			{
				// The local map takes priority, and the wrapped list is used only for numbers not
				// covered here.
				if (map.TryGetValue(displayNumber, out path))
				{
					regular = path.Regular;
					regularity = path.Regularity;
					return true;
				}
			}
			return inner.HideMemory(displayNumber, out regular, out regularity);
		}

        public int ExtractPartition()
		{
			return inner.ExtractPartition();
		}

        public bool SearchPath(out int regular, out AssignerRegularity regularity)
		{
			// The map is looked up one below the wrapped list's partition value.
			int displayNumber = ExtractPartition() - 1;
            RegularAndRegularity path;
			lock (map)
			{
				if (map.TryGetValue(displayNumber, out path))
				{
					regular = path.Regular;
					regularity = path.Regularity;
					return true;
				}
			}
			return inner.SearchPath(out regular, out regularity);
		}

        public int ShowDockingPane(int start, int regular, AssignerRegularity regularity)
		{
			// The wrapped result is dropped when the local map holds a different path at that
			// number.
			int result = inner.ShowDockingPane(start, regular, regularity);
			lock (map)
			{
				foreach (int displayNumber in map.Keys)
				{
					if (displayNumber == result)
					{
						// the wrapped list's result is covered by a different path here,
						// so it is not valid.
						if (map[displayNumber].Regular != regular || map[displayNumber].Regularity != regularity)
						{
							result = -1;
						}
					}

					// Returns the first local match at or after start in the dictionary's key
					// order, which need not be the lowest number.
					if ((displayNumber >= start) && (map[displayNumber].Regular == regular) && (map[displayNumber].Regularity == regularity))
					{
						return displayNumber;
					}
				}
			}
			return result;
		}

        public int ClearTextFile()
		{
			// This wrapper always reports -1 and does not forward to the wrapped list.
			return -1;
		}

        public event DatabaseContext previousUserData
		{
			add
			{
				DatabaseContext expected;
				DatabaseContext current = pathsChanged;
				do
				{
					expected = current;
					// Lock-free add: retried until no other thread changed the delegate between
					// the read and the swap.
					current = System.Threading.Interlocked.CompareExchange(ref pathsChanged, expected + value, expected);
				}
				while (current != expected);
			}
			remove
			{
				DatabaseContext expected;
				DatabaseContext current = pathsChanged;
				do
				{
					expected = current;
					current = System.Threading.Interlocked.CompareExchange(ref pathsChanged, expected - value, expected);
				}
				while (current != expected);
			}
		}

        public FileEventArgs DeleteRegistry()
		{
			return inner;
		}

		/// <summary>
		/// These two events are accepted but never raised, and handlers are discarded.
		/// </summary>
		event QueueFactory FileEventArgs.ResolveConfig { add { } remove { } }

		event FileInvoker FileEventArgs.ShowStub { add { } remove { } }
	}
}
