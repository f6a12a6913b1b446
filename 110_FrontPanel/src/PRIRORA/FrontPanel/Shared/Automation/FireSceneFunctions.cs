using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Automation
{
	/// <summary>
	/// Set up Fire LED trigger switch group.
	/// NB Currently deals only with set switch color.
	/// </summary>
	public class FireSceneFunctions
	{
		/// <summary>
		/// Build the objects into the Assigner.
		/// </summary>
		public FireSceneFunctions()
		{
			// The progress control lights the LED of the cue whose crossfade is under way.
			var progressDisplayControl = new EventAssignerControl( "Cue Navigator Progress", AssignerRegularity.PerConsole, 0, 0 );
			progressDisplayControl.DisplayChanged += ProgressDisplayChanged;
			Assigner.TheAssigner.AssignByName( progressDisplayControl,  "Cue Navigator Progress", AssignerRegularity.PerConsole, 0, 0 );

			var cuesNavigatorDisplayControl = new EventAssignerControl( "Cue Navigator Display", AssignerRegularity.PerConsole, 0, 0 );
			cuesNavigatorDisplayControl.DisplayChanged += CuesNavigatorDisplayChanged;
			Assigner.TheAssigner.AssignByName( cuesNavigatorDisplayControl, "Cue Navigator Display", AssignerRegularity.PerConsole, 0, 0 );
			var cuesNavigatorDisplayFunction = cuesNavigatorDisplayControl;

			// Fire presses are sent back through the cue navigator display control.
			navigatorControl = cuesNavigatorDisplayFunction;
		}

		private readonly AssignerControl navigatorControl;
		/// <summary>
		/// Null until the first cue list comes in; UpdateLedStatus reads it without a check.
		/// </summary>
		private CueNavigatorValueEventArgs currentCueList;
		/// <summary>
		/// One switch per cue routing id, kept for the life of this object; switches are never
		/// removed when a cue leaves the list.
		/// </summary>
		private readonly List<ParamEventTriggerSwitchAssignerFunction<int>> fireSwitches = new List<ParamEventTriggerSwitchAssignerFunction<int>>();
		private readonly object syncObject = new object();
		private static readonly string[] fireSwitchNames = { "Fire" };

		/// <summary>
		/// Handle our fire-able LED's being pressed.
		/// </summary>
		/// <param name="cueId"></param>
		private void OnFireSwitchPressed( int cueId )
		{
            // A routing id may match several cues, and each match is fired by its unique id.
            foreach( CueValueEventArgs cueItem in currentCueList.CueList )
			{
				if( cueItem.RoutingId == cueId )
				{
					int cueUniqueId = cueItem.UniqueId;
					navigatorControl.Send( new FireCueValueEventArgs( cueUniqueId ) );
				}
			}
		}

		/// <summary>
		/// Respond to update of CuesNavigator's CueNavigatorCrossfadeTransitionProgressValueEventArgs
		/// </summary>
		[SuppressMessage( "ReSharper", "UnusedParameter.Local" )]
		private void ProgressDisplayChanged( Object sender, ValueEventArgs e)
		{
            var progress = e as CueNavigatorCrossfadeTransitionProgressValueEventArgs;

			if( progress != null )
			{
				UpdateLedStatus( progress.UniqueId );
			}
		}

		/// <summary>
		/// Respond to update of CuesNavigator's cue list
		/// </summary>
		[SuppressMessage( "ReSharper", "UnusedParameter.Local" )]
		private void CuesNavigatorDisplayChanged( Object sender, ValueEventArgs e)
		{
			// With no cue list, 0 is used, so every LED goes off unless a cue has unique id 0.
			int activeCueId = 0;

            var currentCues = e as CueNavigatorValueEventArgs;

			if( currentCues != null )
			{
				lock( syncObject )
				{
                    foreach( CueValueEventArgs cue in currentCues.CueList )
					{
						// See if we already have this one.
						bool existing = false;

						// ReSharper disable once GenericEnumeratorNotDisposed
                        foreach( ParamEventTriggerSwitchAssignerFunction<int> triggerSwitch in fireSwitches )
						{
							if( triggerSwitch.Regular == cue.RoutingId )
							{
								existing = true;

								// all good - break
								break;
							}
						}

						if( !existing )
						{
                            // The routing id serves as both the switch regular and the value
                            // handed to OnFireSwitchPressed.
                            fireSwitches.Add( new ParamEventTriggerSwitchAssignerFunction<int>(
								"FireScene",
								AssignerRegularity.PerAutomationCue,
                                cue.RoutingId,
                                0,
								fireSwitchNames,
								OnFireSwitchPressed,
                                cue.RoutingId ) );
						}
					}
				}

				// Set after the lock is released, so a progress update at the same moment may
				// still read the old list.
				currentCueList = currentCues;
				activeCueId = currentCues.CurrentCueId;
			}

			UpdateLedStatus( activeCueId );
		}

		/// <summary>
		/// Put the cue indicated in the Fire scene into Pause mode, all others into Off
		/// </summary>
		/// <param name="uniqueId"></param>
		private void UpdateLedStatus( int uniqueId )
		{
			lock( syncObject )
			{
				foreach( ParamEventTriggerSwitchAssignerFunction<int> assignerFunction in fireSwitches )
				{
					bool found = false;
                    foreach (CueValueEventArgs cueItem in currentCueList.CueList)
						{
                            if( assignerFunction.Regular == cueItem.RoutingId )
							{
								found = true;
								// Only the cue whose unique id matches is shown Pause; every other
								// switch with a cue is set Off.
								assignerFunction.SetReleasedLedStatus( uniqueId == cueItem.UniqueId ? LedStatus.Flash : LedStatus.Off );
								break;
							}
						}

					// A switch whose routing id is no longer in the list is forced Off.
					if( !found )
					{
						assignerFunction.SetReleasedLedStatus( LedStatus.Off );
					}
				}
			}
		}
	}
}
