/*
 * Turns changes on a GPI pin into a true/false event status. Build creates a GpiSignalDest on the
 * parent routing id, hooks its DetectedActivity event and registers it in the local trigger
 * registry under the event routing id. Destroy deregisters it, unhooks it and drops it. For each
 * input, DetachTreeNode reads the first pin and derives the status from the action mode and the
 * inversion flag. Both settings come from a memento or settings args, and UpdateData remaps action
 * values in states marked 1.1 or earlier.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.ConsoleIO;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace EventManagement
{
	/// <summary>
	/// Event source host for firing actions on GPI pin change events.
	/// </summary>
	internal class TeltanexResolverActivityService : PRIRORA.EventManagement.EventSourceHost
    {
        private GpiSignalDest userDataPosition;
        /// <summary>
        /// Action mode, defaulting to TRANSITION.
        /// </summary>
        private GpiInputAction optionsInstance;
        /// <summary>
        /// Inversion flag. When true, a Low pin counts as active and the level result is negated.
        /// </summary>
        private bool versionAvailable;
        /// <summary>
        /// Stopwatch timestamp of the last level change accepted in non-TRANSITION modes. It starts
        /// at 0.
        /// </summary>
        private long optionsCollection;
        private readonly bool dataCollection = true;

		public TeltanexResolverActivityService(int categoryHeader, int containerInstance)
		: base(categoryHeader, containerInstance)
		{
			optionsInstance = GpiInputAction.TRANSITION;
			versionAvailable = false;
		}


		// Class to wrap the GpiIO signal dest and pass it into the routing engine.
		public override bool IsRoutable
		{ get { return dataCollection; } }

		public override IRoutable GetRoutable()
		{
			return userDataPosition;
		}


		public override void Build()
		{
			Destroy();

			base.Build();

			userDataPosition = new GpiSignalDest(m_parentRoutingId, 1);
			userDataPosition.DetectedActivity += DetachTreeNode;

			var range = LocalTriggerIORegistry.Instance;
			var range0 = new TriggerSlotIORange(SubHostID.System_1, m_eventRoutingId);
			range0.Dests = new[]{userDataPosition};
			range.RegisterRange(range0);
		}

		public override void Destroy()
		{
			if (userDataPosition!=null)
			{
				var range = LocalTriggerIORegistry.Instance;
				var range0 = new TriggerSlotIORange(SubHostID.System_1, m_eventRoutingId);
				range0.Dests = new[]{userDataPosition};
				range.DeregisterRange(range0);

				userDataPosition.DetectedActivity -= DetachTreeNode;
				// Clearing it makes GetRoutable return null, and keeps a second Destroy from
				// deregistering again.
				userDataPosition = null;
			}

			base.Destroy();
		}

		/// <summary>
		/// Processes gpi inputs.
		/// </summary>
		private void DetachTreeNode(object categoryHeader, GpiInputEventArgs containerInstance)
		{
			var lastVersion = containerInstance.Data as GpiCollection;
			if (lastVersion != null)
			{
				// Only the first pin is considered. An empty list or an Unknown state leaves the
				// status unchanged.
				Gpi clearDataObject = lastVersion.GpiList.FirstOrDefault();
				if (clearDataObject != null && clearDataObject.Status != Gpi.State.Unknown)
				{
					// True when the pin is in its active state: High, or Low when inverted.
					bool loaderList = versionAvailable
						? clearDataObject.Status == Gpi.State.Low
						: clearDataObject.Status == Gpi.State.High;
					// TRANSITION mode reacts only to active edges. The other modes react to both
					// levels.
					if (optionsInstance != GpiInputAction.TRANSITION || loaderList)
					{
						// Status that is not a BoolValueEventArgs counts as false.
						bool logInfo = CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue;
						switch (optionsInstance)
						{
							case GpiInputAction.TRANSITION:
								// Toggles on each active edge: false to true on the first press,
								// back to false on the next.
								logInfo = !logInfo;
								break;
							default:
								// On release, this records whether more than PressHoldDuration
								// milliseconds have passed since the last accepted change. Elapsed
								// ticks are compared with Frequency times milliseconds over 1000.
								// For example, 500 ms at 10,000,000 ticks per second gives
								// 5,000,000 ticks.
								bool hasDuration = false;
								if (!loaderList)
								{
									// time from previous state-change to now
									hasDuration = Stopwatch.GetTimestamp() - optionsCollection > Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000d;
								}
								// The update is skipped only for a release after a long hold in
								// PRESS_AND_HOLD mode, so the status stays true. Otherwise the
								// status follows the level, inverted if flagged, and the timestamp
								// resets.
								if (loaderList || optionsInstance != GpiInputAction.PRESS_AND_HOLD || !hasDuration)
								{
									logInfo = clearDataObject.Status == Gpi.State.High;
									if (versionAvailable)
										logInfo = !logInfo;
									optionsCollection = Stopwatch.GetTimestamp();
								}
								break;
						}
						CurrentStatus = logInfo ? BoolValueEventArgs.True : BoolValueEventArgs.False;
					}
				}
			}
		}


		//
		// Test
		//
		public override void InvokeTest(bool on)
		{
			// Builds a single-pin collection, with pin 1 High for on and Low for off. The same
			// mode logic applies, so in TRANSITION mode each on-test toggles and each off-test is
			// ignored.
			var m = new GpiInputEventArgs(new GpiCollection(new Gpi(1, (on) ? Gpi.State.High : Gpi.State.Low)));
			DetachTreeNode(userDataPosition, m);
		}


		//
		// Memento interface.
		//

		/// <summary>
		/// Class to encapsulate the state of the object.
		/// This is used to allow the state to be saved/load in a single object.
		/// </summary>
		[ProtoContract]
		public class FormDesignerActivityService : EventSourceHostMemento
		{
			/// <summary>
			/// Field numbers 1 and 2 hold the action and the inversion flag in saved states.
			/// </summary>
			[ProtoMember(1)]
			private readonly GpiInputAction versionMap;

			[ProtoMember(2)]
			private readonly bool parentOutput;

			// Default constructor for serialization.
			public FormDesignerActivityService()
			{
			}

			public FormDesignerActivityService(int eventRoutingId, int parentRoutingId, GpiInputAction action, bool inverted)
			: base(eventRoutingId, parentRoutingId)
			{
				this.versionMap = action;
				this.parentOutput = inverted;
			}

			public GpiInputAction SelectProject { get { return versionMap; } }
			public bool TestToolbox { get { return parentOutput; } }
		}


		/// <summary>
		/// No rebuild is needed because DetachTreeNode reads both fields on every input.
		/// </summary>
		public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
		{
			var m = memento as FormDesignerActivityService;
			if (m != null)
			{
				this.optionsInstance = m.SelectProject;
				this.versionAvailable = m.TestToolbox;
			}
		}


		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
		{
			var a = args as GpiEventSourceSettingsValueEventArgs;
			if (a != null)
			{
				this.optionsInstance = a.Action;
				this.versionAvailable = a.Inverted;
			}
		}


		public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new FormDesignerActivityService(m_eventRoutingId, m_parentRoutingId, this.optionsInstance, this.versionAvailable);
		}


		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, this.optionsInstance, this.versionAvailable);
		}


		/// <summary>
		/// Applies to states marked 1.1 or earlier, meaning major below 1, or major 1 with minor at
		/// most 1. N_A becomes TRANSITION and TRANSITION becomes LEVEL. The else-if stops a value
		/// just mapped to TRANSITION from moving on to LEVEL in the same call. A 1.2 state is left
		/// unchanged.
		/// </summary>
		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// support loading older event states
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) // 1.1 and earlier
			{
				if (optionsInstance == GpiInputAction.N_A)
				{
					optionsInstance = GpiInputAction.TRANSITION;
				}
				else if (optionsInstance == GpiInputAction.TRANSITION)
				{
					optionsInstance = GpiInputAction.LEVEL;
				}
			}
		}
	}
}
