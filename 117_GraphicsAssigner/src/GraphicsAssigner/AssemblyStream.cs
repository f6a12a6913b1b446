/*
 * Pages through a display-number-to-regular map taken from PathNumMapViewer, for a normal and a
 * dry form of one regularity. An integer input picks the first display of a page, and values of
 * uriHeader or more select the dry map once that offset is removed. Each page change echoes the
 * number to the displays, hands each registered listener the regular at its own index within the
 * page, and rewrites the label text through a separate string function. BuildBuilder moves to the
 * page that holds a given regular, and map-change events reload the cached map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
	public class AssemblyStream : AssignerFunction, ConnectionHelper
	{
		/// <summary>
		/// Added to display numbers sent out while dry and taken off inputs at or above it, so
		/// input 10005 selects dry display 5.
		/// </summary>
		public const int uriHeader = 10000;
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("PagingFunction", true);

		/// <summary>
		/// Cached map for currentRegularity, reloaded whenever the regularity switches or the
		/// viewer reports a change to that regularity's map.
		/// </summary>
		private Dictionary<int, int> displayToRegular;

		private AssignerRegularity currentRegularity;
		private readonly AssignerRegularity normalRegularity;
		private readonly AssignerRegularity dryRegularity;

		private readonly StringDisplayAssignerFunction labelFunction;

		public FunctionId NavigateTextFile => labelFunction.Id;

		private readonly int pageSize;

		private int firstDisplayNumber;

		/// <summary>
		/// Listeners are added under listenersLock and copied to an array before each notification
		/// round, so a listener added during an update cannot disturb the loop.
		/// </summary>
		private readonly List<PartitionEventArgsServerLayout> listeners = new List<PartitionEventArgsServerLayout>();
		private readonly object listenersLock = new object();

		private readonly string label;
		/// <summary>
		/// When set, DisposeControl refuses every other regularity, which keeps this function on
		/// pathRegularity.
		/// </summary>
		private readonly AssignerRegularity? fixedRegularity = null;

		/// <summary>
		/// Any regularity other than the normal one counts as dry, which drives both the '*' label
		/// prefix and the uriHeader offset.
		/// </summary>
		private bool IsDry => !(currentRegularity == normalRegularity);

		public AssemblyStream(string name, AssignerRegularity regularity, int regular,
		  int channel, string label, AssignerRegularity pathRegularity,
		  string labelName,
		  LedColourType colour = LedColourType.None, int pageSize = 1, bool lockRegularity = false)
		  : base(name, regularity, regular, channel,
				DisplayAs.SingleText, null, InputValidity.Required, OutputValidity.Required,
				DisplayUnits.U2, LedColourType.None, true)
		{
			fixedRegularity = lockRegularity ? (AssignerRegularity?)pathRegularity : null;
			this.pageSize = pageSize;
			this.label = label;
			// Both forms are derived from pathRegularity whichever form it was given in, while
			// currentRegularity keeps the form as given.
			dryRegularity = AssignerRegularityHelper.ToDry(pathRegularity);
			normalRegularity = AssignerRegularityHelper.FromDry(pathRegularity);
			currentRegularity = pathRegularity;
			displayToRegular = GetDisplayToRegular(currentRegularity);
			PathNumMapViewer.TheViewer.MapChanged += new EventHandler<AssignerRegularityEventArgs>(OnMapChanged);
			labelFunction = new StringDisplayAssignerFunction(labelName, regularity, regular,
			  channel, null, label);
			if (colour != LedColourType.None)
			{
				SetBaseColour(colour, true);
				labelFunction.SetBaseColour(colour, true);
			}
			// The first display is set before the label is built, so the first label already shows
			// the 1-to-pageSize range.
			SetFirstDisplay(1);
			UpdateLabel();
		}

		private Dictionary<int, int> GetDisplayToRegular(AssignerRegularity regularity)
		{
			return PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
		}

		private void OnMapChanged(object sender, AssignerRegularityEventArgs args)
		{
			if (args.Regularity == currentRegularity)
			{
				displayToRegular = GetDisplayToRegular(currentRegularity);
				UpdateListeners();
			}
		}

		private void SetFirstDisplay(int displayNumber)
		{
			firstDisplayNumber = displayNumber;
			SendToDisplays(new IntValueEventArgs(IsDry ? displayNumber + uriHeader : displayNumber));
		}

		protected override void Input(ValueEventArgs e)
		{
			IntValueEventArgs intArgs = e as IntValueEventArgs;
			if (!(intArgs is null))
			{
				// Zero and negative numbers are logged and dropped, and SelectDisplay's false
				// result for an out-of-range or refused number is not reported.
				if (intArgs.IntValue > 0)
				{
					SelectDisplay(intArgs.IntValue);
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0,
						"Received input with invalid DisplayNumber {0}", intArgs.IntValue);
				}
				return;
			}
			trace.TraceEvent(TraceEventType.Error, 0,
				"Received Input value of unsupported type {0}", e.GetType());
		}

		/// <summary>
		/// Builds the label text, for example label "Cam", first display 5, page size 4 and dry
		/// gives "*Cam 5-8 ", while a blank page (first display 0) gives "Cam---".
		/// </summary>
		internal string TestPane()
		{
			var builder = new System.Text.StringBuilder();
			if (IsDry) builder.Append('*');
			builder.Append(label);
			if (firstDisplayNumber >= 1)
			{
				int startDisplayNumber = firstDisplayNumber;
				int endDisplayNumber = firstDisplayNumber + pageSize - 1;
				builder.Append(' ').Append(startDisplayNumber).Append('-').Append(endDisplayNumber).Append(' ');
			}
			else
			{
				builder.Append("---");
			}
			return builder.ToString();
		}

		private bool TryGetRegular(int index, out int regular)
		{
			regular = -1;
			// A blank page yields no regular; otherwise index is an offset within the page, so
			// index 2 on a page starting at 5 looks up display 7.
			if (firstDisplayNumber < 1 || displayToRegular == null) return false;
			int displayNumber = index + firstDisplayNumber;
			return displayToRegular.TryGetValue(displayNumber, out regular);
		}

		private void UpdateLabel()
		{
			labelFunction.SendToDisplays(new TextValueEventArgs(TestPane()));
		}

		public void SortControl(PartitionEventArgsServerLayout listener)
		{
			// The new listener is updated at once, so it shows its current regular without waiting
			// for the next page change.
			lock (listenersLock) listeners.Add(listener);
			UpdateListener(listener);
		}

		/// <summary>
		/// Switches to the requested regularity and reloads its map unless a different regularity
		/// is locked; the listeners and label are not updated here, so callers follow it with
		/// ChangePage.
		/// </summary>
		internal bool DisposeControl(AssignerRegularity regularity)
		{
			bool flag = true;
			if (currentRegularity != regularity)
			{
				if (fixedRegularity.HasValue && fixedRegularity.Value != regularity)
				{
					flag = false;
				}
				else
				{
					currentRegularity = regularity;
					displayToRegular = GetDisplayToRegular(currentRegularity);
				}
			}
			return flag;
		}

		private void ChangePage(int displayNumber)
		{
			SetFirstDisplay(displayNumber);
			UpdateListeners();
			UpdateLabel();
		}

		private bool SelectDisplay(int displayNumber)
		{
			AssignerRegularity pathNumberSet;
			// The range check runs after the offset is removed, against the Min and Max of
			// whichever set was chosen.
			if (displayNumber < uriHeader)
			{
				pathNumberSet = normalRegularity;
			}
			else
			{
				displayNumber -= uriHeader;
				pathNumberSet = dryRegularity;
			}
			if (displayNumber < AssignerRegularityHelper.Min(pathNumberSet) ||
				displayNumber > AssignerRegularityHelper.Max(pathNumberSet))
			{
				return false;
			}
			if (!DisposeControl(pathNumberSet)) return false;
			ChangePage(displayNumber);
			return true;
		}
		private void UpdateListener(PartitionEventArgsServerLayout listener)
		{
			var deviceIndex = listener.FreeLine.Index;
			if (TryGetRegular(deviceIndex, out int persistDisplay))
			{
				listener.DeleteEmulator(currentRegularity, persistDisplay);
			}
			else
			{
				// Listeners with no mapped regular at their index are sent StringCode with -1.
				listener.DeleteEmulator(AssignerRegularity.StringCode, -1);
			}
		}
		private void UpdateListeners()
		{
			PartitionEventArgsServerLayout[] snapshot;
			lock (listenersLock) snapshot = listeners.ToArray();
			for (int i = 0; i < snapshot.Length; i++)
			{
				PartitionEventArgsServerLayout listener = snapshot[i];
				UpdateListener(listener);
			}
		}

		public void BuildBuilder(AssignerRegularity regularity, int regular)
		{
			bool regularityChanged = false, result = false;
			// Only the normal and dry forms of this function's regularity are accepted.
			if (regularity != normalRegularity && regularity != dryRegularity)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"EnsureVisible called on {0} with invalid regularity {1}", Id, regularity);
				return;
			}
			if (regularity != currentRegularity)
			{
				// result is true when the switch is refused, and then the page stays as it is.
				result = !DisposeControl(regularity);
				regularityChanged = true;
			}
			if (!result)
			{
				int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(
					regularity, regular);
				// An unmapped path (-1) keeps the current page, or blanks a one-display page.
				int newObjectNumber = pageSize == 1 ? 0 : firstDisplayNumber;
				if (displayNumber >= 1)
				{
					// Rounds down to the start of the page holding the display, so with page size
					// 4 display 7 gives screen index 1 and first display 5, and display 4 gives
					// first display 1.
					int screenIndex = (displayNumber - 1) / pageSize;
					newObjectNumber = screenIndex * pageSize + 1;
				}
				// A regularity switch forces a refresh even when the first display number is
				// unchanged, because the map behind it has changed.
				if (regularityChanged || newObjectNumber != firstDisplayNumber)
				{
					ChangePage(newObjectNumber);
				}
			}
		}

		#region ConnectionHelper Members

		string ConnectionHelper.LoadPath()
		{
			// The function's Id text serves as the connection path.
			return Id.ToString();
		}

		#endregion // ConnectionHelper Members
	}
}
