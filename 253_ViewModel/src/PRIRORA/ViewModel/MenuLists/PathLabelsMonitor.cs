/*
 * Keeps a thread-shared table of path labels, keyed by regularity and regular path number, and
 * raises PathLabelChanged whenever one is stored. BuildPathLabelAssignerControls registers one
 * event-driven assigner control per path. Each control's DisplayChanged event flows through
 * OnControlDisplayChanged into SetPathLabel, which writes the table under a lock and then notifies
 * subscribers. Readers take the same lock, either for a single lookup or for a copy of the whole
 * table.
 */
using System;
using System.Collections.Generic;
using Assigner = PRIRORA.AssignerLib.Assigner;
using AssignableControl = PRIRORA.AssignerLib.AssignableControl;
using EventAssignerControl = PRIRORA.AssignerLib.EventAssignerControl;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.MenuLists
{
	public class PathLabelsMonitor
	{
		private bool controlsBuilt;
		private const string PathLabelFunctionName = "PathLabel";
		private const AssignerFunctionLocation PathLabelLocation = AssignerFunctionLocation.Outside;
		/// <summary>
		/// Static, so it is shared by every monitor. It is incremented once per build call rather
		/// than once per control, so all controls created in one call carry the same number in
		/// their names.
		/// </summary>
		private static int controlInstanceCounter = 1;
		private readonly Dictionary<Tuple<AssignerRegularity, int>, string> labels = new Dictionary<Tuple<AssignerRegularity, int>, string>();
		private EventHandler<PathSpecifierEventArgs> pathLabelChanged;
		
		public void BuildPathLabelAssignerControls(IEnumerable<AssignerRegularity> pathRegularities)
		{
			// A second call on the same monitor throws. The flag is set only after every control
			// has been registered.
			if (controlsBuilt)
			{
				throw new InvalidOperationException("Assigner controls already built");
			}

			foreach (var pathRegularity in pathRegularities)
			{
				// The range runs from Min() to Max() inclusive. For example, a regularity with
				// Min() 1 and Max() 4 gets four controls, for regulars 1, 2, 3 and 4.
				for (var regular = pathRegularity.Min(); regular <= pathRegularity.Max(); regular++)
				{
					var control = new EventAssignerControl("PathLabelControl" + controlInstanceCounter, pathRegularity, regular, 0);
					control.DisplayChanged += OnControlDisplayChanged;
					var functionId = new FunctionId(PathLabelFunctionName, pathRegularity, regular, 0);
					Assigner.TheAssigner.AssignById(control, functionId, PathLabelLocation);
				}
			}
			controlInstanceCounter++;
			controlsBuilt = true;
		}
		
		public Dictionary<Tuple<AssignerRegularity, int>, string> AllLabels
		{
			get
			{
				lock (labels)
				{
					// Hands out a copy, so callers can enumerate it while other threads keep
					// writing labels.
					return new Dictionary<Tuple<AssignerRegularity, int>, string>(labels);
				}
			}
		}

		public string GetPathLabel(AssignerRegularity regularity, int regular)
		{
			var key = Tuple.Create(regularity, regular);
			string path;
			lock (labels)
			{
				// Returns null when no label has been stored yet for that path.
				return labels.TryGetValue(key, out path) ? path : null;
			}
		}

		private void SetPathLabel(AssignerRegularity regularity, int regular, string label)
		{
			var key = Tuple.Create(regularity, regular);
			lock (labels)
			{
				labels[key] = label;
			}
			// The event is raised after the lock is released, so handlers do not run while the
			// lock is held.
			OnPathLabelChanged(new PathSpecifierEventArgs(regularity, regular));
		}
		
		private void OnControlDisplayChanged(object sender, ValueEventArgs e)
		{
			// The cast throws if a control ever raises DisplayChanged with event args of another
			// type.
			var reformatted = (NameDisplayValueEventArgs) e;
			var path = reformatted.LongName;
			var control = (AssignableControl)sender;
			SetPathLabel(control.Regularity, control.Regular, path);
		}

		/// <summary>
		/// Signals that one of the path labels changed.
		/// </summary>
		public event EventHandler<PathSpecifierEventArgs> PathLabelChanged
		{
			add
			{
				EventHandler<PathSpecifierEventArgs> handler = pathLabelChanged;
				EventHandler<PathSpecifierEventArgs> previousHandler;
				// A lock-free add: it combines with the delegate it last read and retries if
				// CompareExchange finds that another thread replaced the field in the meantime.
				do
				{
					previousHandler = handler;
					var newHandler = (EventHandler<PathSpecifierEventArgs>)Delegate.Combine(previousHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref pathLabelChanged, newHandler, previousHandler);
				} while (handler != previousHandler);
			}

			remove
			{
				EventHandler<PathSpecifierEventArgs> handler = pathLabelChanged;
				EventHandler<PathSpecifierEventArgs> previousHandler;
				do
				{
					previousHandler = handler;
					var newHandler = (EventHandler<PathSpecifierEventArgs>)Delegate.Remove(previousHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref pathLabelChanged, newHandler, previousHandler);
				} while (handler != previousHandler);
			}
		}

		private void OnPathLabelChanged(PathSpecifierEventArgs e)
		{
			// The local copy keeps a concurrent removal that sets the field to null from causing a
			// null call between the check and the invoke.
			EventHandler<PathSpecifierEventArgs> handler = pathLabelChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
