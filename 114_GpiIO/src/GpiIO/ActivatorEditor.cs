using PRIRORA.RoutingEngine;
using PRIRORA;
using PRIRORA.NetworkTypes.GpioLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Represents the processor for GpiIO in a GUI context.
	/// </summary>
	public sealed class ActivatorEditor : TreeNodeLoaderPaneSite, TreeNodeConverter // pipeline provider
	{
		private readonly object messageInitialized = new object(); // for syncing access to converter.

		private readonly ProcessEventArgs nodeAvailable;
		private readonly int nodeCount;
		private EventHandler<GpiStatesEventArgs> uriSetHandler;
		private EventHandler<BuilderScope> activeLineHandler;
		private GpioCollection previousOptions;
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="childHandler">The zero-based index of the port whose services this instance will consume.</param>
		/// <param name="sessionPosition">The zero-based index of the session.</param>
		public ActivatorEditor(int childHandler, int sessionPosition)
			: base(childHandler, sessionPosition)
		{
			nodeCount = NodeSite.RebuildStore.AttachAssistant();
			// States must exist before the pulse worker starts, because the worker's callback
			// reads and replaces it.
			States = Unregister(sessionPosition);
			nodeAvailable = new ProcessEventArgs(sessionPosition);
			// The handler is attached before the worker starts, so no expiry can be raised with
			// nobody listening.
			nodeAvailable.userDataAvailable += SearchEditor;
			nodeAvailable.RebuildStore();
			NodeSite.RebuildStore.DisconnectServer(this);
		}
		private static GpioCollection Unregister(int childHandler)
		{
			// GPI numbers start at 1, so a count of 4 gives entries 1, 2, 3 and 4, all starting
			// Unknown.
			IEnumerable<int> values = Enumerable.Range(1, childHandler);
			return new GpioCollection(
				(from value in values
				select SelectStub(value)).ToList()
				);
		}

		#region TreeNodeConverter members
		/// <summary>This value is documented in the base class.</summary>
		public int DeployImage
		{
			get { return nodeCount; }
		}

		/// <summary>This value is documented in the base class.</summary>
		public bool UpdateDockingPane(GpoCollection childHandler)
		{
			GpiCollection m;
			// The pins are updated first, so the state event after this reports the new states.
			DisablePackage(childHandler, out m);
			EditXmlFile(new GpiStatesEventArgs(DeployImage, States));
			NavigateResource(new BuilderScope(m));
			return true;
		}
		private void DisablePackage(GpoCollection childHandler, out GpiCollection sessionPosition)
		{
			List<Gpi> result = new List<Gpi>(childHandler.GpoList.Count);

			foreach (Gpo it in PaneTokenPaneSite.RebuildNode(childHandler.GpoList))
			{
				int sessionPosition2 = it.Number;
				Gpi.State mappedState;
				switch (it.Status)
				{
					// A deactivating pulse drives the pin Active now, and the timer later reports
					// true, which SearchEditor maps back to Inactive.
					case Gpo.State.DeactivatedPulse:
						// A timer starts only when the pin actually changed, so repeating a pulse
						// that is already in effect does not start another one.
						if (SortResource(sessionPosition2, Gpio.State.Active))
						{
							// set a timer to turn the port off if the pulse
							// length is not zero
							nodeAvailable.DisconnectServer(sessionPosition2 - 1, true);
						}
						mappedState = Gpi.State.Deactivated;
						break;
					case Gpo.State.Deactivated:
						// Turn the port off because the pulse length is 0:
						SortResource(sessionPosition2, Gpio.State.Active);
						mappedState = Gpi.State.Deactivated;
						break;
					// The mirror case: the pin goes Inactive now and returns to Active when the
					// timeout expires.
					case Gpo.State.ActivatedPulse:
						if (SortResource(sessionPosition2, Gpio.State.Inactive))
						{
							// Turn the port off and back on if the pulse length is not 0:
							nodeAvailable.DisconnectServer(sessionPosition2 - 1, false);
						}
						mappedState = Gpi.State.Activated;
						break;
					case Gpo.State.Activated:
						// Turn the port on because the pulse length is 0:
						SortResource(sessionPosition2, Gpio.State.Inactive);
						mappedState = Gpi.State.Activated;
						break;
					default:
						// Unrecognised states are left out of the reported GpiCollection.
						continue;  // Do not store this one -- it's not an actual GPI state
				}
				result.Add(new Gpi(sessionPosition2, mappedState));
			}

			sessionPosition = new GpiCollection(result);
		}
		/// <summary>This value is documented in the base class.</summary>
		public GpioCollection States
		{
			get { return previousOptions; }
			private set { previousOptions = value; }
		}
		/// <summary>This value is documented in the base class.</summary>
		public event EventHandler<GpiStatesEventArgs> uriSet
		{
			add
			{
				// Lock-free subscribe: the combined delegate is stored only if nobody replaced the
				// field meanwhile, otherwise the loop retries with the newer value.
				EventHandler<GpiStatesEventArgs> tmp = uriSetHandler;
				EventHandler<GpiStatesEventArgs> tmp2;
				do
				{
					tmp2 = tmp;
					EventHandler<GpiStatesEventArgs> tmp3 = (EventHandler<GpiStatesEventArgs>)Delegate.Combine(tmp2, value);
					tmp = Interlocked.CompareExchange(ref uriSetHandler, tmp3, tmp2);
				} while ((object)tmp != (object)tmp2);
			}
			remove
			{
				// Same compare-and-swap retry as add, using Delegate.Remove.
				EventHandler<GpiStatesEventArgs> tmp = uriSetHandler;
				EventHandler<GpiStatesEventArgs> tmp2;
				do
				{
					tmp2 = tmp;
					EventHandler<GpiStatesEventArgs> tmp3 = (EventHandler<GpiStatesEventArgs>)Delegate.Remove(tmp2, value);
					tmp = Interlocked.CompareExchange(ref uriSetHandler, tmp3, tmp2);
				} while ((object)tmp != (object)tmp2);
			}
		}
		private void EditXmlFile(GpiStatesEventArgs childHandler)
		{
			EventHandler<GpiStatesEventArgs> tmp = uriSetHandler;
			if (tmp != null)
				tmp(this, childHandler);
		}
		private bool SortResource(int childHandler, Gpio.State sessionPosition)
		{
			// The request path and the worker thread both replace States, so the read, copy and
			// write must not interleave.
			lock (messageInitialized)
			{
				int idx = childHandler - 1;
				GpioCollection tempStates = States;
				// A false result means out of range or already in that state, and callers then
				// skip their timer or event.
				if (idx < 0 || idx >= tempStates.GpioList.Count || tempStates.GpioList[idx].Status == sessionPosition) return false; // nothing changed

				// States is never modified in place; a new collection is published, so readers
				// holding the old one see a consistent snapshot.
				List<Gpio> value = tempStates.GpioList.ToList();
				value[idx] = new Gpio(childHandler, sessionPosition);
				States = new GpioCollection(value);
				return true;
			}
		}

		/// <summary>This value is documented in the base class.</summary>
		public event EventHandler<BuilderScope> activeLine
		{
			add
			{
				EventHandler<BuilderScope> tmp = activeLineHandler;
				EventHandler<BuilderScope> tmp2;
				do
				{
					tmp2 = tmp;
					EventHandler<BuilderScope> tmp3 = (EventHandler<BuilderScope>)Delegate.Combine(tmp2, value);
					tmp = Interlocked.CompareExchange(ref activeLineHandler, tmp3, tmp2);
				} while ((object)tmp != (object)tmp2);
			}
			remove
			{
				EventHandler<BuilderScope> tmp = activeLineHandler;
				EventHandler<BuilderScope> tmp2;
				do
				{
					tmp2 = tmp;
					EventHandler<BuilderScope> tmp3 = (EventHandler<BuilderScope>)Delegate.Remove(tmp2, value);
					tmp = Interlocked.CompareExchange(ref activeLineHandler, tmp3, tmp2);
				} while ((object)tmp != (object)tmp2);
			}
		}
		private void NavigateResource(BuilderScope childHandler)
		{
			EventHandler<BuilderScope> tmp = activeLineHandler;
			if (tmp != null)
				tmp(this, childHandler);
		}
		private void SearchEditor(object childHandler, ActionLoader sessionPosition)
		{
			// The timer index is 0-based, so slot 0 is GPI 1.
			int gpiNumber = sessionPosition.DetachMenu + 1;
			// true maps to Inactive and false to Active, which reverses the pin change made when
			// the pulse started.
			Gpio.State createdState = sessionPosition.SearchServer ? Gpio.State.Inactive : Gpio.State.Active;
			// Nothing is reported if the pin already holds that state.
			if (!SortResource(gpiNumber, createdState)) return;

			EditXmlFile(new GpiStatesEventArgs(DeployImage, States));
			// Active is reported as Deactivated, matching the mapping used for requests in
			// DisablePackage.
			Gpi.State trueState = (createdState == Gpio.State.Active)
				? Gpi.State.Deactivated : Gpi.State.Activated;
			Gpi gpi = new Gpi(gpiNumber, trueState);

			NavigateResource(new BuilderScope(new GpiCollection(gpi)));
		}
		#endregion

		#region MemoryPaneSite Members
		string MemoryPaneSite.PublishServer { get { return "Output " + base.AttachPackage; } }
		/// <summary>This value is documented in the base class.</summary>
		PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint MemoryPaneSite.NavigateProcess
		{
			get { return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.AllStatesChanged; }
		}
		#endregion

		/// <summary>This member overrides TreeNodeLoaderPaneSite.CheckToolbox.</summary>
		protected override void CheckToolbox(bool childHandler)
		{
			try
			{
				// Only the disposing path releases resources; the base call in finally still runs
				// either way.
				if (!childHandler) return;
				NodeSite.RebuildStore.AttachContext(DeployImage);
				activeLineHandler = null;
				// The worker is stopped before the handler is detached, so no callbacks are left
				// pending against a half-released instance.
				nodeAvailable.AttachAssistant();
				nodeAvailable.userDataAvailable -= SearchEditor;
			}
			finally
			{
				// Runs even if the cleanup above throws.
				base.CheckToolbox(childHandler);
			}
		}
		private static Gpio SelectStub(int childHandler)
		{
			return new Gpio(childHandler, Gpio.State.Unknown);
		}

	}
}
