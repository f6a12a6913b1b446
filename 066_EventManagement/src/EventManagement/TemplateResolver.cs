/*
 * Turns GPI input activity into an on/off event status. Build creates a GPI signal destination,
 * subscribes to its activity and registers it in the local trigger IO registry under the Logic
 * sub-host and this event's routing id. Destroy deregisters it and clears the destination, so
 * GetRoutable returns null afterwards. Each activity report is reduced to its first GPI, and the
 * configured action and inversion decide whether the status toggles or follows the input. Settings
 * move in and out through WindowEditor mementos or GPI settings event args, and UpdateData remaps
 * actions saved by older versions.
 */
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.GpioLib;
using Gpi = PRIRORA.NetworkTypes.GpioLib.Gpi;
using System;

namespace EventManagement
{
	class TemplateResolver : EventSourceHost
	{
		private GpiSignalDest m_trigger;
		private GpiInputAction m_action;
		/// <summary>
		/// When true, an inactive input counts as active: it is the toggle edge in BiDirectional
		/// mode and gives the opposite status in the other modes.
		/// </summary>
		private bool m_inverted;

		public TemplateResolver( int eventRoutingId, int parentRoutingId )
			: base( eventRoutingId, parentRoutingId )
		{
			m_action = GpiInputAction.BiDirectional;
			m_inverted = false;
		}

		public override IRoutable GetRoutable()
		{
			return m_trigger;
		}

		#region Implementation of IEventSettingsHost

		public override void Build()
		{
			// Tearing down first stops a repeated Build from leaving an older destination
			// registered and subscribed.
			Destroy();

			base.Build();

			m_trigger = new GpiSignalDest( m_parentRoutingId, 1 );
			
			m_trigger.DetectedActivity += OnDetectedActivity;
			
			var ioRegistry = LocalTriggerIORegistry.Instance;
			var ioRange = new TriggerSlotIORange( SubHostID.Logic, m_eventRoutingId )
				{
					Dests = new ITriggerSignalDest[] { m_trigger }
				};
			ioRegistry.RegisterRange( ioRange );
		}

		public override void Destroy()
		{
			if( m_trigger != null )
			{
				var ioRegistry = LocalTriggerIORegistry.Instance;
				var ioRange = new TriggerSlotIORange( SubHostID.Logic, m_eventRoutingId )
				{
					Dests = new ITriggerSignalDest[] { m_trigger }
				};
				ioRegistry.DeregisterRange( ioRange );
				m_trigger.DetectedActivity -= OnDetectedActivity;
				m_trigger = null;
			}

			base.Destroy();

		}


		private void OnDetectedActivity( object sender, GpiInputEventArgs e )
		{
			var gpis = e.Data as GpiCollection;
			if( gpis != null )
			{
				// Only the first GPI in the collection is looked at; an empty collection changes
				// nothing.
				var gpi = gpis.GpiList.FirstOrDefault();
				if( gpi != null )
				{
					// In BiDirectional mode only the active edge, or the inactive edge when
					// inverted, gets through, and each one toggles the status. Other modes act on
					// every report.
					if( m_action != GpiInputAction.BiDirectional
						|| ( m_inverted ? gpi.Status == Gpi.State.Inactive : gpi.Status == Gpi.State.Active ) )
					{
						bool state = false;
						if( m_action == GpiInputAction.BiDirectional )
						{
							// Toggles: a status that is not a BoolValueEventArgs counts as off, so
							// the first qualifying edge sets True.
							state = ( !( CurrentStatus is BoolValueEventArgs ) || !( ( BoolValueEventArgs )CurrentStatus ).BoolValue );
						}
						else
						{
							// For example, in GpiChanged mode with inversion on, an Inactive input
							// gives false, which the inversion turns to true.
							state = ( gpi.Status == Gpi.State.Active );
							if( m_inverted )
							{
								state = ( !state );
							}
						}
						CurrentStatus = state ? BoolValueEventArgs.True : BoolValueEventArgs.False;
					}
				}
			}
		}

		public override void InvokeTest( bool on )
		{
			// Builds a one-GPI report, Active when on, so the test goes through the same mode and
			// inversion rules; in BiDirectional mode without inversion a test with off changes
			// nothing.
			var gpis = new GpiCollection( new Gpi( 1, on ? Gpi.State.Active : Gpi.State.Inactive ) );
			var args = new GpiInputEventArgs( gpis );
			OnDetectedActivity( m_trigger, args );
		}

		public override void ConfigureFromMemento( EventModuleHostMemento memento, Event owner )
		{
			// check we have the right type of Memento.
			var gpiEvent = memento as WindowEditor;
			if( gpiEvent != null )
			{
				m_action = gpiEvent.ViewDockingPane;
				m_inverted = gpiEvent.CleanTeltanex;
			}
		}

		public override void ConfigureFromEventArgs( EventModuleSettingsValueEventArgs args )
		{
			// check we have the right type of EventArgs.
			var gpiEvent = args as GpiEventSourceSettingsValueEventArgs;
			if( gpiEvent != null )
			{
				m_action = gpiEvent.Action;
				m_inverted = gpiEvent.Inverted;
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new WindowEditor( m_eventRoutingId, m_parentRoutingId, m_action, m_inverted );
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			var args = new GpiEventSourceSettingsValueEventArgs( m_eventRoutingId, m_parentRoutingId, m_action, m_inverted );
			return args;
		}

		public override void UpdateData( int oldMajorVersion, int oldMinorVersion )
		{
			// At one point the GpiInputAction Enum was changed from Bi-directional to having BiDirectional defined
			// as GpiInputActivated
			if( oldMajorVersion < 1 || ( oldMajorVersion == 1 && oldMinorVersion <= 1 ) )
			{
				if( m_action == GpiInputAction.GpiInputActivated )
				{
					m_action = GpiInputAction.BiDirectional;
				}
				else if( m_action == GpiInputAction.BiDirectional )
				{
					m_action = GpiInputAction.GpiChanged;
				}
			}
		}

		#endregion

		/// <summary>
		/// Protobuf memento storing the action as member 1 and the inversion flag as member 2.
		/// </summary>
		[ProtoContract]
		public class WindowEditor : EventSourceHostMemento
		{
			[ProtoMember( 1 )] readonly GpiInputAction m_action;
			[ProtoMember( 2 )] readonly bool m_inverted;

			public WindowEditor()
			{ }

			public WindowEditor( int eventRoutingId, int parentRoutingId, GpiInputAction action, bool inverted )
				: base( eventRoutingId, parentRoutingId )
			{
				m_action = action;
				m_inverted = inverted;
			}

			public GpiInputAction ViewDockingPane
			{
				get { return m_action; }
			}

			public bool CleanTeltanex
			{
				get { return m_inverted; }
			}
		}
	}
}
