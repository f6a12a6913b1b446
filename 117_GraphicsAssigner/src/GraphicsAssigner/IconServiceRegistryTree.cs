/*
 * Pages a group of listeners through the display-to-regular map of a wet or dry regularity, so
 * each listener shows the regular at its own offset from the first display number of the current
 * page. A page is chosen in one of two ways: by integer input, where a value offset by
 * parentVersionAndcancelInitialized selects the dry side, or by OrderToolboxAndTestStream, which
 * finds the page that holds a given regular. ShowPage then sends the new first number to the
 * displays, refreshes every registered listener and rewrites the text of a separate label
 * function. When the shared viewer reports a map change for the current regularity, the map is
 * reloaded and the listeners are refreshed.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Text;

namespace GraphicsAssigner
{
	public class IconServiceRegistryTree : AssignerFunction, ControlRegistryTree
	{
		/// <summary>
		/// Offset that marks a dry display number. A dry page starting at 5 is sent as 10005, and
		/// input 10005 selects the dry regularity at display 5.
		/// </summary>
		public const int parentVersionAndcancelInitialized = 10000;

		private readonly List<CommandDesignerRegistryTree> listeners = new List<CommandDesignerRegistryTree>();
		private Dictionary<int, int> displayToRegular;
		private AssignerRegularity currentRegularity;
		private readonly AssignerRegularity wetRegularity;
		private readonly AssignerRegularity dryRegularity;
		private readonly StringDisplayAssignerFunction labelFunction;
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("PagingFunction");
		private readonly int pageSize;
		private int firstDisplayNumber;
		private readonly object listenersLock = new object();
		private readonly string labelPrefix;
		/// <summary>
		/// Set only when lockRegularity is true. ConnectConnectionAndTestStream then refuses any
		/// other regularity.
		/// </summary>
		private readonly AssignerRegularity? lockedRegularity;

		public FunctionId ExtractDeviceAndTestStream { get { return labelFunction.Id; } }

		public IconServiceRegistryTree(string name, AssignerRegularity regularity, int regular,
			int instance, string labelPrefix, AssignerRegularity pagedRegularity,
			string labelName, LedColourType baseColour = LedColourType.Off,
			int pageSize = 1, bool lockRegularity = false) : base(name,
				regularity, regular, instance,
				DisplayAs.Text, null, InputValidity.TextReqd, OutputValidity.Number, DisplayUnits.Amber, LedColourType.Off)
		{
			lockedRegularity = !lockRegularity ? null : (AssignerRegularity?) pagedRegularity;
			this.pageSize = pageSize;
			this.labelPrefix = labelPrefix;
			dryRegularity = AssignerRegularityHelper.ToDry(pagedRegularity);
			wetRegularity = AssignerRegularityHelper.FromDry(pagedRegularity);
			currentRegularity = pagedRegularity;
			displayToRegular = GetDisplayMap(currentRegularity);
			PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
			labelFunction = new StringDisplayAssignerFunction(labelName, regularity,
				regular, instance, null, labelPrefix);
			if (baseColour != LedColourType.Off)
			{
				SetBaseColour(baseColour, true);
				labelFunction.SetBaseColour(baseColour, true);
			}
			// Starts on page 1. This must come after labelFunction is created, because UpdateLabel
			// reads it.
			SetFirstDisplayNumber(1);
			UpdateLabel();
		}

		/// <summary>
		/// True for any current regularity other than the wet one, including one switched to
		/// through ConnectConnectionAndTestStream.
		/// </summary>
		private bool IsDry { get { return currentRegularity != wetRegularity; } }

		private Dictionary<int, int> GetDisplayMap(AssignerRegularity regularity)
		{
			return PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
		}

		private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
		{
			// Changes to other regularities are ignored. Only the listeners are refreshed here;
			// the label and the first number stay as they are.
			if (e.Regularity != currentRegularity) return;
			displayToRegular = GetDisplayMap(currentRegularity);
			UpdateListeners();
		}

		private void SetFirstDisplayNumber(int displayNumber)
		{
			firstDisplayNumber = displayNumber;
			SendToDisplays(new IntValueEventArgs(IsDry ? displayNumber + parentVersionAndcancelInitialized : displayNumber));
		}

		protected override void Input(ValueEventArgs e)
		{
			var args = e as IntValueEventArgs;
			if (args != null)
			{
				// Zero and negative values are logged. The result of SelectDisplayNumber, which is
				// false for out-of-range numbers, is not reported.
				if (args.IntValue > 0) SelectDisplayNumber(args.IntValue);
				else
					Log.TraceEvent(TraceEventType.Error, 0, "Received input with invalid DisplayNumber {0}",
						args.IntValue);
			}
			else
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Received Input value of unsupported type {0}",
					e.GetType());
			}
		}

		/// <summary>
		/// Builds the label text. For a dry page starting at 9 with page size 8 and prefix In, the
		/// text is "*In 9-16 ". With no valid first number it becomes the prefix followed by ---.
		/// </summary>
		internal string DeployFormAndTestStream()
		{
			var text = new StringBuilder();

			if (IsDry) text.Append('*');
			text.Append(labelPrefix);

			if (firstDisplayNumber >= 1)
			{
				var first = firstDisplayNumber;
				var last = firstDisplayNumber + pageSize - 1;
				text.Append(' ').Append(first).Append('-').Append(last).Append(' ');
			}
			else
			{
				text.Append("---");
			}

			return text.ToString();
		}

		/// <summary>
		/// Turns a listener's offset into a display number and looks it up; offset 2 on a page
		/// starting at 9 gives 11. When the number is not mapped, regular is left at the
		/// dictionary's default.
		/// </summary>
		private bool TryGetRegular(int index, out int regular)
		{
			regular = -1;
			if (firstDisplayNumber < 1 || displayToRegular == null) return false;
			var displayNumber = index + firstDisplayNumber;
			return displayToRegular.TryGetValue(displayNumber, out regular);
		}

		private void UpdateLabel()
		{
			labelFunction.SendToDisplays(new TextValueEventArgs(DeployFormAndTestStream()));
		}

		/// <summary>
		/// Registers a listener and gives it the current state at once. The update runs outside the
		/// lock, and adding the same listener twice makes it update twice.
		/// </summary>
		public void ClearDisk(CommandDesignerRegistryTree listener)
		{
			lock (listenersLock)
			{
				listeners.Add(listener);
			}
			UpdateListener(listener);
		}

		/// <summary>
		/// Accepts the current regularity without change. Otherwise it switches and reloads the
		/// map, unless a different locked regularity is set. Listeners and displays are not touched
		/// here, so callers follow an accepted switch with ShowPage.
		/// </summary>
		internal bool ConnectConnectionAndTestStream(AssignerRegularity regularity)
		{
			bool accepted = true;
			if (currentRegularity != regularity)
			{
				if (lockedRegularity != null && lockedRegularity.Value != regularity)
				{
					accepted = false;
				}
				else
				{
					currentRegularity = regularity;
					displayToRegular = GetDisplayMap(currentRegularity);
				}
			}
			return accepted;
		}

		/// <summary>
		/// The first number must be set before the listeners are refreshed, because TryGetRegular
		/// reads it, and before the label, which shows it.
		/// </summary>
		private void ShowPage(int displayNumber)
		{
			SetFirstDisplayNumber(displayNumber);
			UpdateListeners();
			UpdateLabel();
		}

		private bool SelectDisplayNumber(int displayNumber)
		{
			AssignerRegularity regularity;
			if (displayNumber < parentVersionAndcancelInitialized)
			{
				regularity = wetRegularity;
			}
			else
			{
				displayNumber -= parentVersionAndcancelInitialized;
				regularity = dryRegularity;
			}
			// The range check uses the number after the dry offset is removed, against the bounds
			// of the side that was chosen.
			if (displayNumber < AssignerRegularityHelper.Min(regularity) ||
				displayNumber > AssignerRegularityHelper.Max(regularity)) return false;

			if (!ConnectConnectionAndTestStream(regularity)) return false;
			ShowPage(displayNumber);
			return true;
		}

		private void UpdateListener(CommandDesignerRegistryTree listener)
		{
			// The listener's device index is its offset within the page. An unmapped slot gets
			// Unknown and -1.
			int index = listener.CloneDevice.Index;
			int regular;
			if (TryGetRegular(index, out regular))
			{
				listener.RebuildToolbar(currentRegularity, regular);
			}
			else
			{
				listener.RebuildToolbar(AssignerRegularity.Unknown, -1);
			}
		}

		private void UpdateListeners()
		{
			// Iterates over a copy taken under listenersLock, the same lock ClearDisk adds under.
			List<CommandDesignerRegistryTree> snapshot;
			lock (listenersLock)
			{
				snapshot = new List<CommandDesignerRegistryTree>(listeners);
			}
			for (int i = 0; i < snapshot.Count; i++)
			{
				var listener = snapshot[i];
				UpdateListener(listener);
			}
		}

		/// <summary>
		/// Brings the page that holds the given regular into view, for either side of the paged
		/// regularity.
		/// </summary>
		public void OrderToolboxAndTestStream(AssignerRegularity regularity, int regular)
		{
			var regularityChanged = false;
			var rejected = false;
			if (regularity != wetRegularity && regularity != dryRegularity)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "EnsureVisible called on {0} with invalid regularity {1}",
					Id, regularity);
				return;
			}
			if (regularity != currentRegularity)
			{
				rejected = !ConnectConnectionAndTestStream(regularity);
				regularityChanged = true;
			}
			if (!rejected)
			{
				var displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
				if (displayNumber >= 1)
				{
					// Pages are aligned to pageSize. With size 8, display 11 gives page 1 and
					// first number 9.
					var page = (displayNumber - 1) / pageSize;
					var first = (page * pageSize) + 1;
					// Redraws only when the side changed or a different page is needed. A display
					// number below 1 shows nothing.
					if (regularityChanged || first != firstDisplayNumber)
					{
						ShowPage(first);
					}
				}
			}
		}

		string ControlRegistryTree.JoinOptions()
		{
			return Id.ToString();
		}
	}
}
