/*
 * Drives a front-panel quick-scroll selector. The Prev, Next, hold and Enter switches either step
 * through an ordered list of bus-selection states or, once Enter turns scrolling on, move the
 * selected bus inside the current state. A derived class passes the states to the constructor,
 * which links each state to its neighbours in array order, keys them by state value and subscribes
 * to their change events. Stepping only asks a state to select itself; the shared m_currentState
 * changes later, in OnStateChanged, which also turns scrolling off and updates switch validity.
 * Bay function groups are redeployed separately whenever BookmarkContext raises filterSet or
 * idDisposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
	public abstract class IconLoader
	{
		private readonly EventTriggerSwitchAssignerFunction m_previousIcon;

		private readonly EventTriggerSwitchAssignerFunction m_nextIcon;

		private readonly EventTriggerSwitchAssignerFunction m_enterIcon;

		/// <summary>
		/// On the live family the groups and the assigner function are the quick-scroll selector
		/// ones, otherwise Menu1; the choice is fixed once, when the type is initialized.
		/// </summary>
		private static readonly string m_defaultGroup=Options.Options.IsLiveFamily ? "QuickScrollSelectorGroup.Default" : "Menu1Group.Default";
		private static readonly string m_queriedGroup=Options.Options.IsLiveFamily ? "QuickScrollSelectorGroup.Queried" : "Menu1Group.Queried";
		private static readonly string m_busAssignerFunction=Options.Options.IsLiveFamily ? "QuickScrollSelector" : "Menu1";

		private static readonly SeverityTraceSource s_traceSource=new SeverityTraceSource( "TileQuickScrollSelector", true);
		private bool m_active=false;
		private BitmapSet m_currentState=BitmapSet.lastUri;
		private readonly Dictionary<BitmapSet, BitmapSerializer> m_states;

		private static readonly Func<BitmapSerializer, BitmapSet> s_selector=state => state.CurrentState;

		/// <summary>
		/// True while Prev and Next move the bus rather than the state. The setter returns early on
		/// an unchanged value, so the Enter LED is sent On or Off only on a real change.
		/// </summary>
		private bool Active
		{
			get { return m_active; }
			set
			{
				if(value==m_active)
					return;
				m_active=value;
				m_enterIcon.SendToDisplays(m_active ? LedValueEventArgs.On : LedValueEventArgs.Off);
			}
		}

		/// <summary>
		/// Runs on filterSet: every bay except the one holding the queried tile gets the default
		/// group when QuoteReference is set, otherwise the queried group.
		/// </summary>
		private void DeployQueriedGroups(GraphicsAssigner.DirectoryDictionary states)
		{
			int? location=ConsoleHardwareConfigStore.GetBayRegularFromTileId(states.QueriedTileId);

			foreach(int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ChannelTileBayFunctions))
				if(i!=location)
				{
					var group=states.QuoteReference ? m_defaultGroup : m_queriedGroup;

					var selector=new FunctionGroupId( group, AssignerRegularity.ChannelTileBayFunctions, i, 0);

					var partitionFunctionId=new FunctionGroupId("ChanTileBayFunctions", AssignerRegularity.ChannelTileBayFunctions, i, 0);

					// Each bay's group service comes from its own ChanTileBayFunctions partition
					// id, built with the same bay regular as the selector.
					var groupService=Singleton<AssignerGroups.GroupSite>.Instance.AllocatePlugin(partitionFunctionId);
					groupService.ListDeployment(m_busAssignerFunction, selector);
				}
		}

		/// <summary>
		/// Runs on idDisposed and puts the default group back on every bay, with no bay excluded.
		/// </summary>
		private void DeployDefaultGroups()
		{
			foreach(int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ChannelTileBayFunctions))
			{
				var selector =new FunctionGroupId( m_defaultGroup, AssignerRegularity.ChannelTileBayFunctions, i, 0);

				var partitionFunctionId=new FunctionGroupId("ChanTileBayFunctions", AssignerRegularity.ChannelTileBayFunctions, i, 0);

				var groupService=Singleton<AssignerGroups.GroupSite>.Instance.AllocatePlugin(partitionFunctionId);

				groupService.ListDeployment(m_busAssignerFunction, selector);
			}
		}

		/// <summary>
		/// Handler for every state's change event. Clearing Active means a newly selected state
		/// always starts in state-stepping mode with the Enter LED off, and Enter is valid only
		/// when the state has a bus name display.
		/// </summary>
		private void OnStateChanged(BitmapSerializer states)
		{
			m_currentState=states.CurrentState;
			m_enterIcon.SetValidity(states.HasBusScroll);
			Active=false;

			s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetState: Set state to {0}", states.CurrentState);

			// nextPropStore marks a missing neighbour, so Prev is disabled on the first state and
			// Next on the last; for states [A, B, C], selecting A enables only Next.
			bool t1=states.PrevState!=BitmapSet.nextPropStore;
			m_previousIcon.SetInputValidity(t1 ? InputValidity.On : InputValidity.SimpleOff, true);

			bool t2=states.NextState!=BitmapSet.nextPropStore;
			m_nextIcon.SetInputValidity(t2 ? InputValidity.On : InputValidity.SimpleOff, true);
		}

		/// <summary>
		/// Only asks the target state to turn its select control on; m_currentState is changed in
		/// OnStateChanged when that control reports a non-Off value, not here. A state with no
		/// entry is traced and ignored.
		/// </summary>
		private void SelectState(BitmapSet state)
		{
			BitmapSerializer states;
			if(!m_states.TryGetValue(state, out states))
			{
				s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetState: Unable to set state to {0}", state);
				return;
			}

			states.SortReference();
		}

		/// <summary>
		/// Returns null when m_currentState has no entry, which holds at start-up unless some state
		/// is keyed lastUri.
		/// </summary>
		private BitmapSerializer GetCurrentState()
		{
			BitmapSerializer currentState;
			return m_states.TryGetValue(m_currentState, out currentState) ? currentState : null;
		}

		/// <summary>
		/// At either end the neighbour is nextPropStore, which SelectState ignores unless a state
		/// is keyed by it, so stepping does not wrap.
		/// </summary>
		private void StepState(bool next)
		{
			BitmapSerializer currentState=GetCurrentState();

			if(currentState==null)
				return;

			BitmapSet state=next ? currentState.NextState : currentState.PrevState;

			SelectState(state);
		}

		/// <summary>
		/// With scrolling off Prev steps to the previous state; with it on, Prev moves the bus back
		/// by one.
		/// </summary>
		private void OnPrevious()
		{
			if(!Active)
				StepState(false);
			else
				SelectPreviousBus();
		}

		private void OnNext()
		{
			if(!Active)
				StepState(true);
			else
				SelectNextBus();
		}

		/// <summary>
		/// Toggles between stepping states and scrolling buses; OnStateChanged forces it back off.
		/// </summary>
		private void OnEnter()
		{
			Active=!Active;
		}

		/// <summary>
		/// When scrolling, the hold jumps back one page of InsertSymbol buses; otherwise it jumps
		/// straight to the syncObjectCache state.
		/// </summary>
		private void OnPreviousHold()
		{
			if(Active)
			{
				BitmapSerializer s=GetCurrentState();
				int interval=s.InsertSymbol();
				s.AttachNode(-interval);
			} else
				SelectState(BitmapSet.syncObjectCache);
		}

		/// <summary>
		/// Mirror of OnPreviousHold: jumps forward one page, or selects the syncObjectAvailable
		/// state.
		/// </summary>
		private void OnNextHold()
		{
			if(Active)
			{
				BitmapSerializer s=GetCurrentState();
				int interval=s.InsertSymbol();
				s.AttachNode(interval);
			} else
				SelectState(BitmapSet.syncObjectAvailable);
		}

		private void SelectPreviousBus()
		{
			BitmapSerializer s=GetCurrentState();
			s.AttachNode(-1);
		}

		private void SelectNextBus()
		{
			BitmapSerializer s=GetCurrentState();
			s.AttachNode(1);
		}

		/// <summary>
		/// The switch functions are created before any state is wired, so OnStateChanged can always
		/// reach them, and each state gets its neighbours before it is stored. Dictionary.Add
		/// throws if two states share a CurrentState.
		/// </summary>
		protected IconLoader(BitmapSerializer[] states)
		{
			s_traceSource.TraceEvent(TraceEventType.Information, 0, "Creating tile QuickScroll functions");

			m_previousIcon=new LedEventTriggerSwitchAssignerFunction( "QuickScrollerPrev", AssignerRegularity.LogicalBus, 0, 0, new []{"Prev"}, OnPrevious, LedStatus.Blink, LedStatus.Off);

			m_nextIcon=new LedEventTriggerSwitchAssignerFunction("QuickScrollerNext", AssignerRegularity.LogicalBus, 0, 0, new []{"Next"}, OnNext, LedStatus.Blink, LedStatus.Off);

			new LedEventTriggerSwitchAssignerFunction("QuickScrollerPrevHold", AssignerRegularity.LogicalBus, 0, 0, new []{"Pre1"}, OnPreviousHold, LedStatus.Blink, LedStatus.Off);

			new LedEventTriggerSwitchAssignerFunction("QuickScrollerNextHold", AssignerRegularity.LogicalBus, 0, 0, new []{"Pre2"}, OnNextHold, LedStatus.Blink, LedStatus.Off);

			m_enterIcon=new EventTriggerSwitchAssignerFunction("QuickScrollerEnter", AssignerRegularity.LogicalBus, 0, 0, new []{"Entr"}, OnEnter, null /*Led*/, null /*Led*/, LedStatus.Off);

			s_traceSource.TraceEvent(TraceEventType.Information, 0, "Tile QuickScroll functions created");

			m_states=new Dictionary<BitmapSet, BitmapSerializer>();

			// Neighbour links follow the array order of the states' CurrentState values.
			var states1=new NodeDesigner(states.Select(s_selector).ToArray());

			foreach(BitmapSerializer state in states)
			{
				state.ExitActivator(states1);
				state.timerInstance+=OnStateChanged;
				m_states.Add(state.CurrentState, state);
			}

			Singleton<BookmarkContext>.Instance.filterSet+=DeployQueriedGroups;
			Singleton<BookmarkContext>.Instance.idDisposed+=DeployDefaultGroups;
		}

		/// <summary>
		/// Builds previous and next maps over an ordered bus array, with nextPropStore at both
		/// ends. For [A, B, C], properties maps A to nextPropStore, B to A and C to B, while states
		/// maps A to B, B to C and C to nextPropStore.
		/// </summary>
		public class NodeDesigner
		{
/// <summary>
/// Both maps are static, so they are shared by all instances and keep their entries between
/// constructions; Add throws on a bus already present.
/// </summary>
private static readonly Dictionary<BitmapSet, BitmapSet> properties=new Dictionary<BitmapSet, BitmapSet>();

private static readonly Dictionary<BitmapSet, BitmapSet> states=new Dictionary<BitmapSet, BitmapSet>();

public NodeDesigner( BitmapSet[] buses)
{
	for(int i=0, l=buses.Length; i<l; ++i)
	{
		properties.Add(buses[i], i==0 ? BitmapSet.nextPropStore : buses[i-1]);
		states.Add(buses[i], i==l-1 ? BitmapSet.nextPropStore : buses[i+1]);
	}
}

/// <summary>
/// Previous-neighbour lookup used by ExitActivator; DeployIcon is the next-neighbour counterpart
/// over states.
/// </summary>
public BitmapSet SearchPartition( BitmapSet bus)
{
	return Utils.CommandSiteServerLayout.EnablePane(properties, bus, BitmapSet.nextPropStore);
}

public BitmapSet DeployIcon( BitmapSet bus)
{
	return Utils.CommandSiteServerLayout.EnablePane(states, bus, BitmapSet.nextPropStore);
}
		}

		/// <summary>
		/// 	This class handles the transitions between the Selected, Solo, and PFL bus states
		/// </summary>
		protected class BitmapSerializer
		{
private static readonly SeverityTraceSource m_traceSource=new SeverityTraceSource("AssignerStateLookup", true);

private readonly EventAssignerControl m_selectDisplay;
private readonly EventAssignerControl m_nameDisplay;
/// <summary>
/// Last bus reported by the name display; stays null until one arrives, and AttachNode does nothing
/// while it is null.
/// </summary>
private RegularAndRegularity m_selectedBus;
/// <summary>
/// The outer regularity is the main scrolling list; a non-Local inner regularity turns on mixed
/// scrolling, which crosses between the two lists at their ends.
/// </summary>
private readonly AssignerRegularity m_outerRegular;
private readonly AssignerRegularity m_innerRegular;

/// <summary>
/// 	Constructor
/// </summary>
public BitmapSerializer( BitmapSet state, string selectAssigner, string displayRegular=null, AssignerRegularity outerRegular=AssignerRegularity.Local, AssignerRegularity innerRegular=AssignerRegularity.Local)
{
	CurrentState=state;
	// Neighbours stay the nextPropStore marker until ExitActivator sets them.
	PrevState=BitmapSet.nextPropStore;
	NextState=BitmapSet.nextPropStore;
	m_outerRegular=outerRegular;
	m_innerRegular=innerRegular;
	HasBusScroll=false;

	// The select control listens to the selectAssigner function on LogicalBus 0, 0, and its
	// changes reach SetState.
	m_selectDisplay=new EventAssignerControl(selectAssigner+".Ctrl", AssignerRegularity.LogicalBus, 0, 0);
	m_selectDisplay.DisplayChanged+=SetState;
	NetworkFunctionId fid=new NetworkFunctionId(selectAssigner, AssignerRegularity.LogicalBus, 0, 0, AssignerFunctionLocation.AllState);
	Assigner.TheAssigner.AssignById(m_selectDisplay, fid, fid.Location);

	// Without a display regular there is no name display, so HasBusScroll stays false and Enter
	// stays invalid for this state.
	if(string.IsNullOrEmpty(displayRegular))
		return;

	m_nameDisplay=new EventAssignerControl(displayRegular+".Ctrl", AssignerRegularity.LogicalBusLabel, 0, 0);
	m_nameDisplay.DisplayChanged+=SetSelectedBus;
	NetworkFunctionId fid1=new NetworkFunctionId(displayRegular, AssignerRegularity.LogicalBusLabel, 0, 0, AssignerFunctionLocation.AllState);
	Assigner.TheAssigner.AssignById(m_nameDisplay, fid1, fid1.Location);
	HasBusScroll=true;
}

public BitmapSet PrevState { get; private set; }

public BitmapSet CurrentState { get; private set; }

public BitmapSet NextState { get; private set; }

public bool HasBusScroll { get; private set; }

/// <summary>
/// 	Event that's raised when the state has been changed
/// </summary>
public event ResourceSite timerInstance;

/// <summary>
/// 	Fires the state changed event
/// </summary>
private void Call()
{
	// Copying the delegate first stops a handler removed after the null check from causing a null
	// invocation.
	var s=timerInstance;
	if(s!=null)
		s(this);
}

/// <summary>
/// 	Updates the object's knowledge of the state names it transitions from and to
/// </summary>
public void ExitActivator( NodeDesigner states)
{
	PrevState=states.SearchPartition(CurrentState);
	NextState=states.DeployIcon(CurrentState);
}

/// <summary>
/// 	Notifies the object that it has been selected
/// </summary>
public void SortReference()
{
	if(m_selectDisplay==null)
	{
		m_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Ignoring select state because there is no select control");
		return;
	}
	m_selectDisplay.Send(SwitchValueEventArgs.On);
}

/// <summary>
/// 	When the select control has been changed, then tell everyone about the new state
/// </summary>
private void SetState( object sender, ValueEventArgs e)
{
	// Only LED values other than Off count as a selection; non-LED values are ignored too.
	var ledEventArgs=e as LedValueEventArgs;
	if(ledEventArgs==null)
		return;
	if(ledEventArgs.LedStatus==LedStatus.Off)
		return;
	m_traceSource.TraceEvent(TraceEventType.Information, 0, "State {0} was selected", CurrentState);
	Call();
}

/// <summary>
/// 	Sets the currently selected bus
/// </summary>
public void AttachNode(int v)
{
	// Moves the selection v places through the visible display numbers and sends the result to the
	// name display; m_selectedBus itself changes only in SetSelectedBus.
	if(m_selectedBus==null)
	{
		m_traceSource.TraceEvent(TraceEventType.Information, 0, "Selected bus was null");
		return;
	}

	// The inner list is used only when mixed scrolling is on and the selected bus already has the
	// inner regularity.
	bool mixed=m_innerRegular!=AssignerRegularity.Local;
	bool regularSame=m_selectedBus.Regularity==m_innerRegular;
	AssignerRegularity regular=mixed && regularSame ? m_innerRegular : m_outerRegular;

	int displayNumber=PathNumMapViewer.TheViewer.GetDisplayNumber(m_selectedBus.Regularity, m_selectedBus.Regular);
	if(displayNumber==-1)
	{
		m_traceSource.TraceEvent(TraceEventType.Warning, 0, "No displaynumber found for {0} {1} ", m_selectedBus.Regularity, m_selectedBus.Regular);
		return;
	}

	List<int> buses=PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regular);
	// IndexOf gives -1 when the display number is not visible in that list, so v of 1 then lands
	// on index 0.
	int currentIndex=buses.IndexOf(displayNumber);

	int newIndex=currentIndex+v;
	AssignerRegularity regularity=regular;
	// When the selected bus has the inner regularity, moving before the start continues at the
	// last entry of the outer list; otherwise the index clamps to 0.
	if(newIndex < 0)
	{
		if(regularSame)
		{
			List<int> visibleDisplayNumbers=PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(m_outerRegular);
			regularity=m_outerRegular;
			newIndex=visibleDisplayNumbers.Count-1;
			buses=visibleDisplayNumbers;
		}
		else
			newIndex=0;
	} else if(newIndex >= buses.Count)
	{
		// Past the end the list is paged: with 20 buses and interval 8, currentIndex 17 is on page
		// 2 and the last page (19/8) is also 2, so mixed scrolling from the outer list moves to
		// the start of the inner list; from index 12, page 1 differs and the index clamps to 19.
		int interval=InsertSymbol();
		int gridCurrentIndex=currentIndex/interval;
		int outputGlobalSize=(buses.Count-1)/interval;
		if(mixed && !regularSame && (gridCurrentIndex==outputGlobalSize))
		{
			List<int> visibleDisplayNumbers=PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(m_innerRegular);
			regularity=m_innerRegular;
			newIndex=0;
			buses=visibleDisplayNumbers;
		} else
			newIndex=buses.Count-1;
	}

	// Checked before indexing, so an empty list returns even when newIndex is -1 after the clamp
	// or wrap above.
	if(buses.Count==0)
		return;
	int i=buses[newIndex];

	// Maps the display number back to a regular in the chosen regularity; an unmapped number
	// leaves the selection unchanged.
	int? relativeBank=PathNumMapViewer.TheViewer.GetRegular(regularity, i);
	if(!relativeBank.HasValue)
		return;
	var selectedBus=new RegularityRegularValueEventArgs(regularity, relativeBank.Value);
	m_traceSource.TraceEvent(TraceEventType.Information, 0, "Selecting bus {0} {1}", selectedBus.Regularity, selectedBus.Regular);

	m_nameDisplay.Send(selectedBus);
}

/// <summary>
/// Page size used by the hold jumps and by the last-page test in AttachNode: 10 when the outer
/// regularity is ChannelTileBayLogical, 8 otherwise.
/// </summary>
public int InsertSymbol()
{
	return m_outerRegular!=AssignerRegularity.ChannelTileBayLogical ? 8 : 10;
}

/// <summary>
/// 	When the displaying bus has been changed, then store it
/// </summary>
private void SetSelectedBus( object sender, ValueEventArgs e)
{
	// Arguments of any other type are logged and leave the previous selection in place.
	var r=e as RegularityRegularValueEventArgs;
	if(r==null)
	{
		m_traceSource.TraceEvent(TraceEventType.Error, 0, "Selected bus had invalid args");
	} else
	{
		m_traceSource.TraceEvent(TraceEventType.Information, 0, "m_selectedBus_DisplayChanged {0} {1}", r.Regularity, r.Regular);
		m_selectedBus=new RegularAndRegularity(r.Regularity, r.Regular);
	}
}

/// <summary>
/// 	Represents a method that will handle when the state internaly changes
/// </summary>
/// <param name = "newState"></param>
public delegate void ResourceSite( BitmapSerializer newState);
		}

		/// <summary>
		/// nextPropStore is the no-neighbour marker in the state links, lastUri is the initial
		/// current state, and syncObjectCache and syncObjectAvailable are the hold targets when not
		/// scrolling.
		/// </summary>
		public enum BitmapSet
		{
nextPropStore,

syncObjectCache,

activeManager,

wrapperDisposed,

firstName,

filterInitialized,

timerInstance,

firstKeywords,

outputLength,

handlerDisposed,

lastUri,

idHandle,

nextLock,

line,

syncObjectAvailable,

queryInstance,

userDataToken,

lastReason,

namesInstance
		}
	}
}
