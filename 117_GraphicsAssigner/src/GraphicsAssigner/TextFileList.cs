using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner {
	/// <summary>
	/// Keeps one ordered path list per entry of RegularityTypes, and all lists form a single
	/// overview position space. Lists are replaced whole by a background task after the path map
	/// changes, and the update task runs at most once at a time.
	/// </summary>
	public class TextFileList : FileEventArgs {
		/// <summary>
		/// Quiet period in milliseconds. Each update pass sleeps this long and repeats the sleep
		/// while further map changes keep arriving.
		/// </summary>
		private const int UpdateRefresh = 1000;
		private readonly bool _padControlPaths;
		/// <summary>
		/// Slot i always holds the list for RegularityTypes[i]. The order of the array therefore
		/// sets the order of the overview positions.
		/// </summary>
		private readonly List<RegularAndRegularity>[] _pathLists = new List<RegularAndRegularity>[RegularityTypes.Length];
		private readonly AutoResetEvent _updateEvent = new AutoResetEvent(false);
		private readonly List<int> _pendingRegularities = new List<int>(RegularityTypes.Count());
		private readonly Object _updateLock = new Object(); // Synchronization object
		private bool _updateTaskRunning;
		private int _emptyRegularityCount;
		private DatabaseContext _mDatabaseContextHandlers;

		public TextFileList(bool padControlPaths = true) {
			_padControlPaths = padControlPaths;
			for (int i = 0; i < RegularityTypes.Length; ++i) {
				// The FullFunctionMap entry reads the ExternalDest slot when it pads. That slot
				// comes earlier in RegularityTypes, so it is already filled here.
				_pathLists[i] = GetPaths(RegularityTypes[i]);
				if (!_pathLists[i].Any())
					++_emptyRegularityCount;
			}

			// Subscribing only after every list is built means a change event cannot run against
			// an unfilled slot.
			PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
		}

		private static SeverityTraceSource _traceSource = new SeverityTraceSource("OverviewLayer", true);
		private static readonly AssignerRegularity[] RegularityTypes = {
			AssignerRegularity.LocalChan,
			AssignerRegularity.RemoteChan,
			AssignerRegularity.Tone,
			AssignerRegularity.Generated,
			AssignerRegularity.Module,
			AssignerRegularity.TopoRemoteChan,
			AssignerRegularity.EndpointChan,
			AssignerRegularity.MainOutput,
			// Fake asset based PathRegularity values
			AssignerRegularity.LogicalConsole,
			AssignerRegularity.PerMatrixChan,
			AssignerRegularity.ExternalDest,
			AssignerRegularity.FullFunctionMap
		};

		public List<RegularAndRegularity> ReplacePage(AssignerRegularity pathRegularity) {
			int i = IndexOfRegularity(pathRegularity);
			if (i >= 0 && i < _pathLists.Length) {
				List<RegularAndRegularity> pathPaths = _pathLists[i];
				// Copies each entry, so callers cannot change the stored list through the returned
				// one.
				return pathPaths.Select(pn => new RegularAndRegularity(pn.Regularity, pn.Regular)).ToList();
			}
			return new List<RegularAndRegularity>();
		}

		/// <summary>
		/// Returns true when all of the RegularityTypes have returned some ports, false otherwise.
		/// </summary>
		public bool BatchBuildRegistry {
			get { return _emptyRegularityCount == 0; }
		}


		private static int IndexOfRegularity(AssignerRegularity pathRegularity) {
			for (int i = 0; i < RegularityTypes.Length; ++i) {
				if (RegularityTypes[i] == pathRegularity)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Returns a list of the three-tuples from a PathNumMapViewer where the first member of the tuple has the
		/// given AssignerRegularity.
		/// Sorts the visible Paths returned according to GetDisplayNumber.
		/// Pads control Paths with 0 Regularity and 0 Regular to make a multiple of the number of paths on a page.
		/// </summary>
		/// <param name="pathRegularity"></param>
		private List<RegularAndRegularity> GetPaths(AssignerRegularity pathRegularity) {
			var result = new List<RegularAndRegularity>();
			var paths = (from regular in PathNumMapViewer.TheViewer.GetVisibleRegulars(pathRegularity) select regular).ToList();

			foreach (var regular in paths) {
				result.Add(new RegularAndRegularity(pathRegularity, regular));
			}
			// Orders entries by display number before padding. The padding entries added below
			// therefore always stay at the end.
			result.Sort((x, y) => CompareDisplayNumbers(x, y));

			if (_padControlPaths && pathRegularity != AssignerRegularity.ExternalDest) {
				const int numberOfPathsInMenuList = 12;
				//not for ExtDest pages as there are no control paths
				//for main outputs page only count ext paths
				int controls = pathRegularity == AssignerRegularity.FullFunctionMap
					? (result.Count + _pathLists[IndexOfRegularity(AssignerRegularity.ExternalDest)].Count) % numberOfPathsInMenuList
					: result.Count % numberOfPathsInMenuList;
				if (controls > 0) {
					for (int pad = 0; pad < numberOfPathsInMenuList - controls; ++pad) {
						// Padding entries have Regularity 0 and Regular 0, and position lookups
						// return them like real paths.
						result.Add(new RegularAndRegularity(0, 0));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// This callback can be called by messages from multiple threads (within a single process).
		/// We want to block all threads so that new regularity types are all appended at the same time.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMapChanged(object sender, AssignerRegularityEventArgs e) {
			int i = IndexOfRegularity(e.Regularity);
			if (i >= 0) {
				// A regularity that changes several times is queued only once. Duplicates would
				// only repeat the same rebuild.
				lock (_pendingRegularities) {
					if (!_pendingRegularities.Contains(i))
						_pendingRegularities.Add(i);
				}

				lock (_updateLock) {
					// The event is set before the running flag is checked. A task that is already
					// running then sees this change, either in its quiet-wait loop or in the check
					// made by its continuation.
					_updateEvent.Set();
					// Only the first thread to get here starts the update task; later ones
					// rely on that task picking up their modification
					if (!_updateTaskRunning) {
						_updateTaskRunning = true;
						Task.Factory.StartNew(UpdateRegularityTask, TaskCreationOptions.LongRunning)
							.ContinueWith(UpdateRegularityFinished);
					}
				}
			}
		}

		private void UpdateRegularityTask() {
			try {
				Utils.ControlProviderPaneSite.CloseConfig("UpdateRegularityTask");

				// Wait for things to become silent
				do {
					// Keeps sleeping until a full interval passes with no new event. This folds a
					// burst of map changes into one rebuild.
					Thread.Sleep(UpdateRefresh);
				} while (_updateEvent.WaitOne(0));

				// OK, we've stopped receiving PathRegularity updates
				int[] updateRegularity;
				lock (_pendingRegularities) {
					// Takes a snapshot and clears the queue under the lock. Changes that arrive
					// later queue up for the next pass.
					updateRegularity = _pendingRegularities.ToArray();
					_pendingRegularities.Clear();
				}

				bool updateAll = false;
				bool providerCurrent = false;
				foreach (int regularity in updateRegularity) {
					var type = RegularityTypes[regularity];
					bool wasEmpty = !_pathLists[regularity].Any();
					_pathLists[regularity] = GetPaths(type);
					// While some lists were empty at startup, each rebuild that fills an empty list
					// lowers the count. When
					// the count reaches zero, handlers are told to refresh from position 0. After
					// that, only the earliest changed position is reported.
					if (_emptyRegularityCount > 0) {
						if (wasEmpty && _pathLists[regularity].Any())
							--_emptyRegularityCount;
						if (_emptyRegularityCount == 0) {
							updateAll = true;
						}
					} else {
						providerCurrent = true;
					}
				}

				var callback = _mDatabaseContextHandlers;
				if (updateAll) {
					if (callback != null)
						callback(0, -1);
				} else if (providerCurrent && callback != null) {
					int min = Int32.MaxValue;
					foreach (int i in updateRegularity) {
						var sum = 0;
						// The start position of list i is the sum of the lengths of the lists
						// before it. The smallest such start among the changed lists is passed to
						// the handlers.
						for (int j = 0; j < i; ++j) {
							var list = _pathLists[j];
							sum += list.Count;
						}
						min = Math.Min(min, sum);
					}
					callback(min, -1);
				}
			}
			catch (Exception ex) {
				_traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateRegularityTask: {0}", ex);
			}
			finally {
				Utils.ControlProviderPaneSite.DisableNode();
			}
		}

		/// <summary>
		/// Continuation delegate to handle the completion of an UpdateRegularityTask(). Will restart the task
		/// if required, or set _updateTaskRunning to false, returning indication that the task is no
		/// longer active.
		/// </summary>
		/// <param name="task"></param>
		private void UpdateRegularityFinished(Task task) {
			try {
				Utils.ControlProviderPaneSite.CloseConfig("UpdateRegularityFinishedTask");

				lock (_updateLock) {
					// The event is checked under the same lock that OnMapChanged uses. A change
					// that arrives after the quiet wait therefore restarts the task, and
					// _updateTaskRunning stays true throughout.
					if (_updateEvent.WaitOne(0)) {
						// Another duplicate update has arrived during our possibly slow processing
						// We must restart the task without turning the lock off ourselves
						Task.Factory.StartNew(UpdateRegularityTask, TaskCreationOptions.LongRunning)
							.ContinueWith(UpdateRegularityFinished);
					} else {
						// No event arrived - we're safe to leave the lock and allow our boolean check
						// to see that we're currently inactive
						_updateTaskRunning = false;
					}
				}
			}
			catch (Exception ex) {
				_traceSource.TraceEvent(TraceEventType.Error, 0,
				                         "UpdateRegularityFinishedTask: {0}", ex);
			}
			finally {
				Utils.ControlProviderPaneSite.DisableNode();
			}
		}

		/// <summary>
		/// Maps a flat overview position to its entry by walking the lists in order. For example,
		/// with list lengths 12 and 24, position 15 is entry 3 of the second list.
		/// </summary>
		public bool HideMemory(int position, out int input, out AssignerRegularity regularity) {
			input = 0;
			regularity = 0;
			if (position < 0)
				return false;
			int i = 0;
			for (int j = 0; j < RegularityTypes.Length; ++j) {
				// Store offset to here (lazy evaluation on (new) j pass)
				List<RegularAndRegularity> path = _pathLists[j];
				int newitems = i + path.Count;
				if (position < newitems) {
					input = path[position - i].Regular;
					regularity = path[position - i].Regularity;
					return true;
				}
				i = newitems;
			}
			return false;
		}

		public int ExtractPartition() {
			int result = 0;
			for (int i = 0; i < RegularityTypes.Length; ++i) {
				List<RegularAndRegularity> path = _pathLists[i];
				result += path.Count;
			}

			return result;
		}

		public bool SearchPath(out int track, out AssignerRegularity regularity) {
			track = 0;
			regularity = 0;
			// Walks backward, so the result is the last entry of the last list that is not empty.
			for (int i = RegularityTypes.Length - 1; i >= 0; --i) {
				List<RegularAndRegularity> path = _pathLists[i];
				var lastOrDefault = path.LastOrDefault();
				if (lastOrDefault != null) {
					track = lastOrDefault.Regular;
					regularity = lastOrDefault.Regularity;
					return true;
				}
			}
			return false;
		}

		public int ShowDockingPane(int min, int track, AssignerRegularity regularity) {
			int i = 0;
			for (int j = 0; j < RegularityTypes.Length; ++j) {
				List<RegularAndRegularity> path = _pathLists[j];
				int newitems = i + path.Count;
				// Search on this page...
				if (min < newitems) {
					for (int k = 0; k < path.Count; ++k)
						if (track == path[k].Regular && regularity == path[k].Regularity && i + k >= min)
							return i + k;
				}
				i = newitems;
			}
			return -1;
		}

		public int ClearTextFile() {
			return -1;
		}

		public event DatabaseContext previousUserData {
			add { _mDatabaseContextHandlers += value; }
			remove { _mDatabaseContextHandlers -= value; }
		}

		event QueueFactory FileEventArgs.ResolveConfig {
			add { }
			remove { }
		}

		event FileInvoker FileEventArgs.ShowStub {
			add { }
			remove { }
		}

		private static int CompareDisplayNumbers(RegularAndRegularity left, RegularAndRegularity right) {
			int l = PathNumMapViewer.TheViewer.GetDisplayNumber(left.Regularity, left.Regular);
			int r = PathNumMapViewer.TheViewer.GetDisplayNumber(right.Regularity, right.Regular);
			if (l < r)
				return -1;
			if (l > r)
				return 1;
			return 0;
		}
	}
}
