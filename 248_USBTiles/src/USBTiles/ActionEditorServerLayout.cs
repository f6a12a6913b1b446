using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace USBTiles
{
	#region EncoderLabelDisplayControl+EncoderLabelAssistant

	/// <summary>An assistant that shows legends, values and an optional label on a tile bitmap.</summary>
	public class ActionEditorServerLayout : MemoryContextServerLayout, FunctionInvokerServerLayout
	{
		protected readonly int valueLeft;
		protected readonly int valueTop;
		protected readonly int valueWidth;
		protected readonly int valueHeight;
		protected readonly ProjectTableServerLayout.ControlOptionsServerLayout valueColour;
		protected readonly int legendLeft;
		protected readonly int legendTop;
		protected readonly int legendWidth;
		protected readonly int legendHeight;
		protected readonly ProjectTableServerLayout.ControlOptionsServerLayout legendColour;
		protected readonly int labelLeft;
		protected readonly int labelTop;
		protected readonly int labelWidth;
		protected readonly int labelHeight;
		protected readonly ProjectTableServerLayout.ControlOptionsServerLayout labelColour;
		protected readonly StringAlignment labelAlignment;
		private readonly bool legendsEnabled;

		/// <summary>Constructor for EncoderLabelAssistant.</summary>
		/// <param name="owner">Receives the assistants created here.</param>
		/// <param name="name">Help name for this assistant.</param>
		/// <param name="parent">Parent to which this assistant is attached.</param>
		/// <param name="index">This assistant's index.</param>
		/// <param name="signalCount">Number of IO signals.</param>
		/// <param name="display">The display whose bitmap is drawn.</param>
		/// <param name="showLegends">True if legends are drawn.</param>
		/// <param name="hasLabel">True if a separate label signal is hooked up.</param>
		public ActionEditorServerLayout(MenuItemAttributeServerLayout owner, string name, AssignerRegularity parent, int index, int signalCount, DomainManagerServerLayout display, bool showLegends = true, bool hasLabel = false)
			: base(name, parent, index, signalCount, display)
		{
			valueTop = display.Bitmap.CheckMenuItem;
			valueWidth = display.Bitmap.outputLength;
			valueHeight = display.Bitmap.CheckMenuItem;
			valueColour = ProjectTableServerLayout.ControlOptionsServerLayout.firstName;
			legendTop = display.Bitmap.UpdateDisk;
			legendWidth = display.Bitmap.outputLength;
			legendHeight = display.Bitmap.UpdateDisk;
			legendColour = ProjectTableServerLayout.ControlOptionsServerLayout.activeManager;
			labelTop = 0;
			labelWidth = display.Bitmap.outputLength;
			// Without legends the label takes the value height, because it has nothing to share
			// the area with.
			labelHeight = showLegends ? display.Bitmap.UpdateDisk : display.Bitmap.CheckMenuItem;
			labelColour = ProjectTableServerLayout.ControlOptionsServerLayout.activeManager;
			labelAlignment = StringAlignment.Near;
			legendsEnabled = showLegends;

			// The label signal exists only when it is asked for. Otherwise hasUsbBeenFound stays
			// false and the label handlers never run.
			if (hasLabel)
			{
				EventAssignerControl dac = new EventAssignerControl(name + ".Label", parent, index, signalCount);
				dac.PrepareChanged += OnLabelPrepareChanged;
				dac.DisplayChanged += OnLabelDisplayChanged;
				owner.FormatDevice(dac);
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("EncoderLabelTileBitmapDisplayControl", true);

		#region FunctionInvokerServerLayout Members
		/// <summary>Show the legends on the tile.</summary>
		/// <param name="prep">The prepare arguments holding the legends.</param>
		void FunctionInvokerServerLayout.FreeBuilder(PrepareEventArgs prep)
		{
			// When legends are disabled, the legend area is left as it is.
			if (!legendsEnabled) return;

			string content;
			// Null or empty legends clear the legend area instead of leaving old text.
			if (prep.Legends == null || prep.Legends.Length < 1)
				content = string.Empty;
			else
				content = OpenControl(new List<string>(prep.Legends), legendLeft, legendTop, legendWidth, legendHeight, legendColour, true);

			idSet.Bitmap.SaveMenu(content, legendLeft, legendTop, legendWidth, legendHeight,
				legendColour, true,
				StringAlignment.Center, StringAlignment.Center, true, false, false);

			idSet.InsertEditor();
		}

		/// <summary>Show the value on the tile.</summary>
		/// <param name="gen">Formats the value.</param>
		/// <param name="value">The value to be formatted and displayed.</param>
		/// <param name="prep">The value's corresponding prepare arguments.</param>
		/// <param name="forceUpdate">Not used by this assistant.</param>
		void FunctionInvokerServerLayout.JoinTemplate(ValueDisplayStringGenerator gen, RealValueEventArgs value, RealPrepareEventArgs prep, bool forceUpdate)
		{
			idSet.Bitmap.SaveMenu(gen.FullDisplayString(value, prep),
				valueLeft, valueTop, valueWidth, valueHeight, valueColour,
				false, StringAlignment.Center, StringAlignment.Center, true, false, false);
			idSet.InsertEditor();

		}
		#endregion

		private void OnLabelPrepareChanged(object sender, PrepareEventArgs e)
		{
			// Label text is shown only while the label's output is valid. When it becomes invalid,
			// the label is cleared straight away.
			hasUsbBeenFound = e.OutputValid == OutputValidity.Valid;
			if (!hasUsbBeenFound)
				ShowLabel(null);
		}

		private void OnLabelDisplayChanged(object sender, ValueEventArgs e)
		{
			// Label values are ignored until a valid prepare has been seen.
			if (!hasUsbBeenFound) return;

			List<string> txt;
			TextValueEventArgs txv = e as TextValueEventArgs;
			StringListValueEventArgs sle = e as StringListValueEventArgs;

			if (txv != null) txt = new List<string> { txv.TxtValue };
			else if (sle != null) txt = sle.StringListValue;
			else
			{
				// For an unsupported value type the label is cleared after the error is traced.
				txt = null;
				trace.TraceEvent(TraceEventType.Error, 0, "DisplayLabel can't display value of type {0}.", e.GetType());
			}


			ShowLabel(txt);
		}

		private void ShowLabel(List<string> lines)
		{
			string img = lines != null ? OpenControl(lines, labelLeft, labelTop, labelWidth, labelHeight, labelColour, true) : string.Empty;

			idSet.Bitmap.SaveMenu(img, labelLeft, labelTop, labelWidth, labelHeight,
				labelColour, true,
				StringAlignment.Center, labelAlignment, true, false, false);


			idSet.InsertEditor();
		}
		private bool hasUsbBeenFound;
	}

	#endregion

	#region NumberLabelDisplayControl+NumberLabelAssistant

	/// <summary>Base for assistants that provide the tile update members themselves.</summary>
	internal abstract class BuilderStackServerLayout : FunctionInvokerServerLayout
	{
		public abstract void FreeBuilder(PrepareEventArgs prep);

		public abstract void JoinTemplate(ValueDisplayStringGenerator gen, RealValueEventArgs value, RealPrepareEventArgs prep, bool forceUpdate);
	}

	#endregion

	#region NumberCollectionDisplayControl+NumberCollectionElement and NumberCollectionAssistant

	/// <summary>An assistant for NumberCollectionDisplayControl that shows a layer
	/// in a collection of numbers.</summary>
	public class SymbolOptionsServerLayout : MemoryContextServerLayout
	{
		private readonly DomainManagerServerLayout numberCollection;
		/// <summary>Constructor for NumberCollectionAssistant.</summary>
		/// <param name="name">Help name for this assistant.</param>
		/// <param name="parent">Parent to which this assistant is attached.</param>
		/// <param name="index">This assistant's index.</param>
		/// <param name="signalCount">Number of IO signals.</param>
		/// <param name="display">The display whose bitmap is drawn.</param>
		public SymbolOptionsServerLayout(string name, AssignerRegularity parent, int index, int signalCount,
			DomainManagerServerLayout display)
			: base(name, parent, index, signalCount, display)
		{
			// Each instance keeps its own display, which decides the size it draws at.
			numberCollection = display;
		}

		/// <summary>Converts the value so that it can be displayed on a label.</summary>
		/// <param name="value">The value that has changed .</param>
		public override void Display(ValueEventArgs value)
		{
			LayerCueEventArgs clue = value as LayerCueEventArgs;
			if (clue == null)
			{
				//then numberCollectionValueDisplayControl can't do anything
				base.Display(value);
				return;
			}
			ActivatorListServerLayout img = ReduceImage(clue);
			base.Display(img);
		}
		/// <summary>Constructs an image of some numbers with one of them selected, then shows the image.</summary>
		/// <param name="value">The value used to construct the image.</param>
		/// <returns>The constructed image.</returns>
		private ActivatorListServerLayout ReduceImage(LayerCueEventArgs value)
		{
			// The area is split into three equal rows, so at most three layer names are drawn.
			// With one name it goes in the middle row, and with two they are centred by starting
			// half a row down.
			int rowHeight = numberCollection.ReplaceDisk / 0x3;
			int halfRowHeight = rowHeight / 0x2;
			ProcessConverterServerLayout buffer = new ProcessConverterServerLayout(numberCollection.FreeLine,
				numberCollection.ReplaceDisk);

			int top;
			switch (value.LayerNames.Count)
			{
				// With no layers the result is an empty buffer of the display's size.
				case 0: return new ActivatorListServerLayout(buffer);
				case 1: top = rowHeight; break;
				case 2: top = halfRowHeight; break;
				default: top = 0; break;
			}

			// Only the first three layers are drawn. The selected one uses a different colour, and
			// a selected index of 3 or more highlights nothing.
			for (int z = Math.Min(3, value.LayerNames.Count), numRows = 0; numRows < z; numRows++)
			{
				buffer.SaveMenu(value.LayerNames[numRows], 0, top, numberCollection.FreeLine, rowHeight,
					numRows == value.SelectedLayer ? ProjectTableServerLayout.ControlOptionsServerLayout.Connecting : ProjectTableServerLayout.ControlOptionsServerLayout.Present,
					true, StringAlignment.Center, StringAlignment.Center, true, false, false);
				top += rowHeight;
			}
			return new ActivatorListServerLayout(buffer);
		}
	}
	#endregion

	#region DisplayControlAssistant
	public abstract class MethodAttributeServerLayout : MemoryContextServerLayout, FunctionInvokerServerLayout
	{
		protected PrepareEventArgs eventStore;
		protected abstract void SaveAction(PrepareEventArgs prep);
		protected abstract void BatchBuild(ValueDisplayStringGenerator gen, RealValueEventArgs value, RealPrepareEventArgs prep);

		protected MethodAttributeServerLayout(string name, AssignerRegularity parent, int index, int signalCount, DomainManagerServerLayout display)
			: base(name, parent, index, signalCount, display) { }

		#region IAssistant Members

		public virtual void FreeBuilder(PrepareEventArgs prep)
		{
			// A clone is kept only when the arguments differ from the stored ones, so later
			// changes to the caller's object do not alter what the refresh timer redraws.
			if(eventStore == null || !eventStore.Equals(prep))
				eventStore = (PrepareEventArgs)prep.Clone();
			SaveAction(prep);
		}

		public virtual void JoinTemplate(ValueDisplayStringGenerator gen, RealValueEventArgs value, RealPrepareEventArgs prep, bool forceUpdate)
		{
			BatchBuild(gen, value, prep);
		}

		#endregion
	}
	#endregion

	#region DisplayControlTimerAssistant
	/// <summary>Assistant for a display that needs to refresh the data from time to time.</summary>
	public abstract class MethodStreamServerLayout : MethodAttributeServerLayout
	{
		private const int refreshDelay = 1000;

		private readonly object _sync;
		private Timer _refreshTimer;
		private bool _observing;

		/// <summary>Displays a value and updates the display as often as necessary with fresh data.</summary>
		/// <param name="name">Help name for this assistant.</param>
		/// <param name="parent">Parent to which this assistant is attached.</param>
		/// <param name="index">This assistant's index.</param>
		/// <param name="signalCount">Number of IO signals.</param>
		/// <param name="display">The display whose bitmap is drawn.</param>
		protected MethodStreamServerLayout(string name, AssignerRegularity parent, int index, int signalCount, DomainManagerServerLayout display)
			: base(name, parent, index, signalCount, display)
		{
			_refreshTimer = new Timer(ConnectActivity);
			_sync = new object();
			ObserveRecentlyMovedState = true;
		}

		~MethodStreamServerLayout()
		{
			if(_refreshTimer != null)
			{
				_refreshTimer.Dispose();
				_refreshTimer = null;
			}
		}
		/// <summary>True if tile stream should refresh data automatically.</summary>
		public bool ObserveRecentlyMovedState
		{
			get { return _observing; }
			set { _observing = value; }
		}

		private void ConnectActivity(object state)
		{
			bool enter = false;
			object acquired = null;
			try
			{
				// This is the same lock FreeBuilder takes, so a timer refresh and an incoming
				// prepare event never run SaveAction at the same time. Monitor is re-entrant, so
				// calling the overridden FreeBuilder from here while the lock is held does not
				// deadlock.
				Monitor.Enter(acquired = _sync, ref enter);
				// Until a first FreeBuilder stores the prepare arguments, a timer tick has nothing
				// to redraw and does nothing.
				if(eventStore != null)
					FreeBuilder(eventStore); // refresh data automatically
			}
			finally
			{
				if(enter) Monitor.Exit(acquired);
			}
		}

		#region DisplayControlAssistant

		public override void FreeBuilder(PrepareEventArgs prep)
		{
			bool enter = false;
			object acquired = null;
			try
			{
				Monitor.Enter(acquired = _sync, ref enter);
				base.FreeBuilder(prep);
			}
			finally
			{
				if(enter) Monitor.Exit(acquired);
			}
		}

		public override void JoinTemplate(ValueDisplayStringGenerator gen, RealValueEventArgs value, RealPrepareEventArgs prep, bool forceUpdate)
		{
			// The return fires when observing is on and the call is not forced, or when gen or
			// value is null. A forced call passes through even while observing, and
			// base.JoinTemplate always receives true.
			if(ObserveRecentlyMovedState && !forceUpdate || gen == null || value == null) return; // avoid cast exception in derived classes
			base.JoinTemplate(gen, value, prep, true);
			// This re-arms the timer as a one-shot (period -1). ConnectActivity runs refreshDelay
			// ms (1000) after the last value shown and redraws from the stored prepare arguments,
			// and each new value pushes that run back again.
			_refreshTimer.Change(refreshDelay, -1);
		}

		#endregion
	}
	#endregion
	#region TempestQueueDisplayControl+TempestQueueAssistant

	/// <summary>Assistant for a complex tile that is a delegate and contains another tile - it
	/// has the extra functionality of showing acquired events and the queue index on a label.
	/// </summary>
	public class PaneQueueServerLayout : MethodStreamServerLayout
	{
		private const int _headerIndex = 1;
		private const int _footerIndex = 2;
		private const ProjectTableServerLayout.ControlOptionsServerLayout _followerItem = ProjectTableServerLayout.ControlOptionsServerLayout.activeManager;
		private const ProjectTableServerLayout.ControlOptionsServerLayout _recordItem = ProjectTableServerLayout.ControlOptionsServerLayout.syncObjectCache;
		private readonly int rowLeft;
		private readonly int followerTop;
		private readonly int recordTop;
		private readonly int rowWidth;
		private readonly int itemHeight;
		private readonly int rowHeight;
		private readonly int rightLeft;
		private readonly int footerTop;
		private readonly int halfWidth;
		private readonly int labelHeight;
		private bool _isQueueIndexPresent;
		private bool _followed;
		private readonly TreeNodeSerializerServerLayout _helper;
		private string queryStateText;
		private bool showQueryState;
		private readonly DomainManagerServerLayout numberCollection;
		private readonly int innerLeft = 1;
		private readonly int headerTop = 1;
		private readonly string[] rowTexts = new string[2];

		/// <summary>Ctor for complex tile.</summary>
		/// <param name="owner">Receives the assistants created here.</param>
		/// <param name="name">Help name for this assistant.</param>
		/// <param name="parent">Parent used to send/receive IO.</param>
		/// <param name="index">Used by the parent to identify IO signals.</param>
		/// <param name="signalCount">Number of IO signals.</param>
		/// <param name="display">The display whose bitmap is drawn.</param>
		/// <param name="observe">True if the tile refreshes its data automatically.</param>
		public PaneQueueServerLayout(MenuItemAttributeServerLayout owner, string name, AssignerRegularity parent, int index, int signalCount, DomainManagerServerLayout display,
			bool observe = true)
			: base(name, parent, index, signalCount, display)
		{
			ObserveRecentlyMovedState = observe;
			rowLeft = 0;
			followerTop = display.Bitmap.UpdateDisk;
			recordTop = followerTop + display.Bitmap.UpdateDisk;
			rowWidth = display.Bitmap.outputLength;
			itemHeight = display.Bitmap.CheckMenuItem;
			rowHeight = display.Bitmap.UpdateDisk;
			// The two pixels taken off leave the footer labels a little shorter than a full row.
			// footerTop then puts them flush with the bottom edge.
			labelHeight = display.Bitmap.UpdateDisk - 2;
			// The two halves split around InsertSymbol with a gap in between: the left one ends
			// two pixels before it, and the right one starts one pixel after it.
			halfWidth = display.Bitmap.InsertSymbol - 1 - 1;
			rightLeft = display.Bitmap.InsertSymbol + 1;
			footerTop = display.Bitmap.handlerDisposed - labelHeight;
			numberCollection = display;

			EventAssignerControl fladc = new EventAssignerControl(name + ".FlipToFader", parent, index, signalCount);
			fladc.DisplayChanged += ClearStore;
			owner.FormatDevice(fladc);

			EventAssignerControl focdac = new EventAssignerControl(name + ".ShowFollowDetail", parent, index, signalCount);
			focdac.DisplayChanged += DisconnectDevice;
			owner.FormatDevice(focdac);

			EventAssignerControl pdac = new EventAssignerControl(name + ".QueriedPathLabel", parent, index, signalCount);
			pdac.DisplayChanged += ExitDatabase;
			owner.FormatDevice(pdac);

			EventAssignerControl qsdac = new EventAssignerControl(name + ".QueryState", parent, index, signalCount);
			qsdac.DisplayChanged += EditAction;
			owner.FormatDevice(qsdac);

			_helper = new TreeNodeSerializerServerLayout(this);
			owner.FormatDevice(this);
		}

		private void EditAction(object sender, ValueEventArgs e)
		{
			LedValueEventArgs led = e as LedValueEventArgs;
			if(led == null) return;

			showQueryState = led.LedStatus != LedStatus.Off;
			UnregisterToolbar();
		}

		private void ExitDatabase(object sender, ValueEventArgs e)
		{
			TextValueEventArgs txt = e as TextValueEventArgs;
			if(txt == null) return;

			queryStateText = String.Format("Q {0}", txt.TxtValue);
			UnregisterToolbar();
		}

		private void DisconnectDevice(object sender, ValueEventArgs e)
		{
			LedValueEventArgs led = e as LedValueEventArgs;
			if(led == null) return;

			_followed = led.LedStatus == LedStatus.Red;
			UnregisterToolbar();
		}

		#region FunctionInvokerServerLayout Members

		/// <summary>
		/// This override runs the base logic under the lock in
		/// MethodStreamServerLayout, so the prepare arguments are stored and the legends redrawn
		/// whether or not a queue index is present.
		/// </summary>
		public override void FreeBuilder(PrepareEventArgs prep)
		{
			base.FreeBuilder(prep);
		}

		/// <summary>Stores the prepare arguments and shows the legends if a queue index is present.</summary>
		/// <param name="prep">The prepare arguments holding the legends.</param>
		public void ReplaceMethod(PrepareEventArgs prep)
		{
			if(eventStore == null || !eventStore.Equals(prep))
				eventStore = (PrepareEventArgs)prep.Clone();
			// The legends row is redrawn from the prepare arguments only while a queue index is
			// present. Otherwise they are just stored for later.
			if(_isQueueIndexPresent) SaveAction(prep);
		}
		#endregion


		protected override void SaveAction(PrepareEventArgs prep)
		{
			if(prep.Legends == null || prep.Legends.Length < 1) rowTexts[1] = null;
			else
				rowTexts[1] = OpenControl(new List<string>(prep.Legends),
					 rowLeft, recordTop, rowWidth, rowHeight, _followerItem, true);
			UnregisterToolbar();
		}

		protected override void BatchBuild(ValueDisplayStringGenerator gen, RealValueEventArgs value, RealPrepareEventArgs prep)
		{
			ProcessConverterServerLayout queue = idSet.Bitmap;
			string main = gen.FullDisplayString(value, prep);
			// The value is drawn only when there is a bitmap and the generator produced a string.
			// Otherwise the tile stays as it is.
			if(queue == null || main == null) return;

			queue.SaveMenu(rowTexts[0], rowLeft, followerTop, rowWidth, rowHeight,
				_followerItem, true, StringAlignment.Center, StringAlignment.Center, true, false, false);
			queue.SaveMenu(main, rowLeft, recordTop, rowWidth, rowHeight,
				_followerItem, false,
				StringAlignment.Center, StringAlignment.Center, true, _isQueueIndexPresent, false);

			idSet.InsertEditor();
		}

		/// <summary>Show the name of the target tile on a label.</summary>
		/// <param name="value">The value to be shown.</param>
		public void OpenToolbox(ValueEventArgs value)
		{
			StringListValueEventArgs sv = value as StringListValueEventArgs;
			if(sv != null)
				rowTexts[0] = OpenControl(new List<string>(sv.StringListValue),
					 rowLeft, followerTop, rowWidth, rowHeight, _followerItem, true);
			else
			{
				TextValueEventArgs txt = value as TextValueEventArgs;
				if(txt != null)
				{
					// Temporary text does not replace the stored header text.
					if(txt is TempTextValueEventArgs) return;
					rowTexts[0] = txt.TxtValue;
				}
				else rowTexts[0] = null;
			}

			UnregisterToolbar();
		}



		public void OrderBuilder(ActivityResolverServerLayout.AssistantHelperServerLayout location, ValueEventArgs e)
		{
			int left, top, width;
			StringAlignment alignment;

			switch (location)
			{
				case ActivityResolverServerLayout.AssistantHelperServerLayout.nextPropStore:
					left = innerLeft;
					top = headerTop;
					width = numberCollection.FreeLine;
					alignment = StringAlignment.Near;
					break;

				case ActivityResolverServerLayout.AssistantHelperServerLayout.syncObjectCache:
					left = innerLeft;
					top = footerTop;
					width = halfWidth;
					alignment = StringAlignment.Near;
					break;

				case ActivityResolverServerLayout.AssistantHelperServerLayout.activeManager:
					left = rightLeft;
					top = footerTop;
					width = halfWidth;
					alignment = StringAlignment.Far;
					break;

				default:
					// Only the three known label locations can be drawn, and any other location
					// throws.
					throw new ArgumentOutOfRangeException("location");
			}
			string img;
			// In follow mode the header and footer labels are drawn empty, whatever value arrives.
			if(_followed) img = null;
			else
			{
				TextValueEventArgs txt = e as TextValueEventArgs;
				if(txt != null) img = txt.TxtValue;
				else
				{
					StringListValueEventArgs sle = e as StringListValueEventArgs;
					if(sle != null)
					{
						List<string> sl = sle.StringListValue;
						if(sl == null || sl.Count < 1) img = null;
						else img = OpenControl(new List<string>(sl), left, top, width, labelHeight, _recordItem, false);
					}
					else img = "---";
				}
			}
			idSet.Bitmap.SaveMenu(img, left, top, width, labelHeight, _recordItem,
				false, alignment, StringAlignment.Center, true, false, false);
			idSet.InsertEditor();
		}

		private void ClearStore(object sender, ValueEventArgs e)
		{
			LedValueEventArgs led = e as LedValueEventArgs;
			if(led == null) return;

			bool pmExists = led.LedStatus == LedStatus.Red;
			// Repeated LED updates with the same state leave the tile as it is, and only a change
			// of state triggers a redraw.
			if(pmExists == _isQueueIndexPresent) return;

			_isQueueIndexPresent = pmExists;

			UnregisterToolbar();
		}

		private void UnregisterToolbar()
		{
			// Follow mode replaces both rows with the fixed words "Follow" and "Detail". When the
			// query state is on, it then takes priority for the top row, even over follow mode.
			string followerContent = _followed ? "Follow" : rowTexts[0];
			string recordContent = _followed ? "Detail" : rowTexts[1];

			followerContent = showQueryState ? queryStateText : followerContent;

			idSet.Bitmap.SaveMenu(followerContent, rowLeft, followerTop, rowWidth, rowHeight, _followerItem,
				true, StringAlignment.Center, StringAlignment.Center, true, false, false);
			idSet.Bitmap.SaveMenu(recordContent, rowLeft, recordTop, rowWidth, rowHeight, _followerItem, true,
				StringAlignment.Center, StringAlignment.Center, true, _isQueueIndexPresent, false);

			idSet.InsertEditor();
		}

		/// <summary>Assistant for this complex tile that holds the sub assistant.</summary>
		public class TreeNodeSerializerServerLayout : FunctionInvokerServerLayout
		{
			private readonly PaneQueueServerLayout _parent;

			/// <summary>Ctor for our little helper assistant.  This assistant just relays back to
			/// the "real" tile assistant.</summary>
			/// <param name="parent">The actual complex assistant.</param>
			public TreeNodeSerializerServerLayout(PaneQueueServerLayout parent)
			{
				_parent = parent;
			}

			#region FunctionInvokerServerLayout Members

			public void FreeBuilder(PrepareEventArgs prep)
			{
				// Prepare events always reach the parent, and ReplaceMethod checks whether a
				// queue index is present.
				_parent.ReplaceMethod(prep);
			}

			/// <summary>
			/// Values shown through this relay are ignored, because the parent draws its own value
			/// rows.
			/// </summary>
			public void JoinTemplate(ValueDisplayStringGenerator gen, RealValueEventArgs value, RealPrepareEventArgs prep, bool forceUpdate)
			{
			}

			#endregion
		}
	}


	#endregion
	#region RootDocumentDisplayControl+RootDocumentAssistant

	/// <summary>The assistant that wraps the hidden functionality.</summary>
	public abstract class DomainServerLayout : AssignerFunction
	{
		// The current tile mode.
		private TileTestModeType _tileTestMode;

		// Changes the appearance when the tile mode changes.
		internal abstract void FormatProcess();

		/// <summary>Constructor for RootDocumentAssistant.</summary>
		/// <param name="name">Help name for this assistant.</param>
		/// <param name="parent">Parent to which this assistant is attached.</param>
		/// <param name="index">This assistant's index.</param>
		/// <param name="signalCount">Number of IO signals.</param>
		/// <param name="displayType">How the assistant is displayed.</param>
		protected DomainServerLayout(string name, AssignerRegularity parent, int index, int signalCount,
			DisplayAs displayType = DisplayAs.Tile)
			: base(name, parent, index, signalCount, displayType, null)
		{
		}

		// Remote test mode signal
		protected static readonly ValueEventArgs remoteTestMode = new LedValueEventArgs(LedStatus.Red, LedColourType.Static, LedColourType.Off);
		// Remote lock signal
		protected static readonly ValueEventArgs remoteLock = LedValueEventArgs.Off;

		/// <summary>The tile's current test mode.</summary>
		public virtual TileTestModeType DeletePackage
		{
			get { return _tileTestMode; }

			set
			{
				_tileTestMode = value;
				// Every assignment, even of the same mode, triggers FormatProcess.
				FormatProcess();
			}
		}

		/// <summary>Change the tile visibility.</summary>
		/// <param name="colour">The new colour to use for the remote visibility light.</param>
		public virtual void ReduceConnection(LedColourType colour)
		{
			// The visibility colour travels as the LED's first colour, with Off as the second, and
			// the status is always Red.
			SendToDisplays(new LedValueEventArgs(LedStatus.Red, colour, LedColourType.Off));
		}
	}
	#endregion
}
