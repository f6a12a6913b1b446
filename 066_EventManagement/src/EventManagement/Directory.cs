/*
 * Turns a user key press into an on/off event status, using a trigger function taken from the
 * event manager and attached to the owning event. Build fetches the trigger, then attaches it to
 * the event, either one already stored by ConfigureFromMemento or one looked up by routing id.
 * While attached, the event's name is shown as the trigger's legend and trigger firings update
 * CurrentStatus according to m_action. Destroy disables and detaches the trigger and event so a
 * later Build can fetch them again, and MenuItemTree saves and restores the action.
 */
using ProtoBuf;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
	class Directory : EventSourceHost
	{
		/// <summary>
		/// Chooses between toggling on each press and following press/release directly; starts as
		/// ToggleOn.
		/// </summary>
		private UserKeyAction m_action;
		private EventTriggerAssignerFunction m_trigger;
		private Event m_triggeringEvent;

		public Directory( int eventRoutingId, int parentRoutingId )
			: base( eventRoutingId, parentRoutingId )
		{
			m_action = UserKeyAction.ToggleOn;
		}

		/// <summary>
		/// The event is always stored, but the name and trigger subscriptions only happen when a
		/// trigger is present; otherwise Build attaches the stored event once it has the trigger.
		/// </summary>
		private void AttachToEvent( Event triggeringEvent )
		{
			m_triggeringEvent = triggeringEvent;

			if( m_trigger != null && m_triggeringEvent != null )
			{
				m_triggeringEvent.NameChanged += NamesOnNamesChanged;
				// Called directly so the legend shows the current name at once rather than waiting
				// for the first rename.
				NamesOnNamesChanged( m_triggeringEvent, null );

				m_trigger.SetInputValidity( InputValidity.Enabled, true );
				m_trigger.SetOutputValidity( OutputValidity.Enabled, true );
				m_trigger.Triggered += eventTrigger_Triggered;
			}
		}

		#region Implementation of IEventSettingsHost

		public override void Build()
		{
			base.Build();

			if( m_trigger == null )
			{
				// Runs only when no trigger is held, which is the case on first build and after
				// Destroy nulls it.
				m_trigger = Singleton<EventManager>.Instance.UnregisterPackageAndClearCommand( m_eventRoutingId );
				// An event stored before the trigger existed, such as by ConfigureFromMemento, is
				// attached now that the trigger is available.
				if( m_triggeringEvent != null )
				{
					AttachToEvent( m_triggeringEvent );
				}
			}

			if( m_triggeringEvent == null )
			{
				// if not already attached go and find it.
				Event foundEvent = Singleton<EventManager>.Instance.FindEventByRoutingId( m_eventRoutingId );
				if( foundEvent != null )
				{
					AttachToEvent( foundEvent );
				}
			}
		}

		private void NamesOnNamesChanged( object sender, EventArgs e )
		{
			if( m_triggeringEvent != null && m_trigger != null )
			{
				// The legend is replaced with a one-element array holding just the event's current
				// name.
				m_trigger.ReplaceLegends( new string[] { m_triggeringEvent.Name }, true );
			}
		}

		public override void Destroy()
		{
			if( m_trigger != null )
			{
				// Output is disabled before input, the reverse of the order used when attaching.
				m_trigger.SetOutputValidity( OutputValidity.Disabled, true );
				m_trigger.SetInputValidity( InputValidity.Disabled, true );
				m_trigger.ResetLegends();

				m_trigger.Triggered -= eventTrigger_Triggered;

				// Nulling the trigger makes the next Build fetch it again from the event manager.
				m_trigger = null;
			}

			if( m_triggeringEvent != null )
			{
				m_triggeringEvent.NameChanged -= NamesOnNamesChanged;
				m_triggeringEvent = null;
			}

			base.Destroy();

		}

		private void eventTrigger_Triggered( object sender, EventArgs e )
		{
			var switchArgs = e as SwitchValueEventArgs;
			// In ToggleOn mode only presses get through; releases are ignored so that one
			// press-and-release flips the state once. Other modes handle both, and anything that
			// is not SwitchValueEventArgs is ignored.
			if( switchArgs != null
				&& ( m_action != UserKeyAction.ToggleOn || switchArgs.SwitchValue == SwitchEventType.Press ) )
			{
				bool state = false;
				if( m_action == UserKeyAction.ToggleOn )
				{
					// Flips the status: for example True with a press gives False, and a status
					// that is not a BoolValueEventArgs counts as off, so it becomes True.
					state = ( !( CurrentStatus is BoolValueEventArgs ) || !( ( BoolValueEventArgs )CurrentStatus ).BoolValue );
				}
				else
				{
					state = ( switchArgs.SwitchValue == SwitchEventType.Press );
				}
				CurrentStatus = ( state ? BoolValueEventArgs.True : BoolValueEventArgs.False );
			}
		}

		/// <summary>
		/// Does nothing until Build has obtained a trigger; otherwise a press or release is fed
		/// through the normal handler.
		/// </summary>
		public override void InvokeTest( bool on )
		{
			if( m_trigger != null )
			{
				eventTrigger_Triggered( null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release );
			}
		}

		#endregion

		public override void ConfigureFromMemento( EventModuleHostMemento memento, Event owner )
		{
			// check we have the right type of Memento.
			var userKeyMemento = memento as MenuItemTree;
			// Mementos of another type are ignored, leaving the event and action unchanged.
			if( userKeyMemento != null )
			{
				AttachToEvent( owner );
				m_action = userKeyMemento.ViewDockingPane;
			}
		}

		public override void ConfigureFromEventArgs( EventModuleSettingsValueEventArgs args )
		{
			// check we have the right type of EventArgs.
			var userKeyEvent = args as UserKeyEventSourceSettingsValueEventArgs;
			if( userKeyEvent != null )
			{
				m_action = userKeyEvent.Action;
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new MenuItemTree( m_eventRoutingId, m_parentRoutingId, m_action );
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			var args = new UserKeyEventSourceSettingsValueEventArgs( m_eventRoutingId, m_parentRoutingId, m_action );
			return args;
		}

		/// <summary>
		/// Protobuf memento holding the key action as member 1; the parameterless constructor is
		/// there for deserialization.
		/// </summary>
		[ProtoContract]
		public class MenuItemTree : EventSourceHostMemento
		{
			[ProtoMember( 1 )] readonly UserKeyAction m_action;

			public MenuItemTree()
			{ }

			public MenuItemTree( int eventRoutingId, int parentRoutingId, UserKeyAction action )
				: base( eventRoutingId, parentRoutingId )
			{
				m_action = action;
			}

			public UserKeyAction ViewDockingPane
			{
				get { return m_action; }
			}
		}
	}
}
