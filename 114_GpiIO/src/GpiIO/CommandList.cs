using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// A GPI selrifen.
	/// </summary>
	public sealed class CommandList : ProjectTypeAspectToken, TreeNodeSerializer
	{
		/// <summary>
		/// Gets the unique ID of this source.
		/// </summary>
		public int SortSymbol { get { return uid; } }

		/// <summary>
		/// Returns all states, regardless of the changed state.
		/// </summary>
		public GpioCollection States { get; private set; }

		/// <summary>
		/// Raised when the states change.
		/// </summary>
		public event EventHandler<GpiStatesEventArgs> valuesList;

		/// <summary>
		/// Applies GPO commands to the states.
		/// </summary>
		public bool DeleteAspect(GpoCollection commands)
		{
			// States are applied first, so both events below see the updated collection.
			GpiCollection changed;
			ApplyCommands(commands, out changed);

			// Sent even when no state actually changed, for example when every command repeated
			// the current state.
			RaiseStatesChanged(new GpiStatesEventArgs(SortSymbol, States));
			RaiseDataReady(new ComponentTree(changed));
			return true;
		}

		/// <summary>
		/// Applies GPO commands and collects the resulting GPI states.
		/// </summary>
		private void ApplyCommands(GpoCollection commands, out GpiCollection changed)
		{
			var gpis = new List<Gpi>(commands.GpoList.Count);
			// Commands are numbered from 1; a number outside 1..count is ignored by SetState but
			// still reported in changed.
			foreach (Gpo gpo in ClientAspectToken.AttachFile(commands.GpoList))
			{
				int number = gpo.Number;
				Gpi.State state;
				switch (gpo.Status)
				{
					// FailSafe sets Active and then starts a pulse that reverts to Inactive after
					// about 500 ms; the pulse starts only if the state really changed.
					case Gpo.State.FailSafe:
						if (SetState(number, Gpio.State.Active))
							pulser.ExitXmlFile(number - 1, true);
						state = Gpi.State.Active;
						break;
					// On and Off set the state without a pulse, so the state holds until the next
					// command.
					case Gpo.State.On:
						SetState(number, Gpio.State.Active);
						state = Gpi.State.Active;
						break;
					// Failed is the inverse pulse: Inactive now, back to Active when the pulse
					// ends.
					case Gpo.State.Failed:
						if (SetState(number, Gpio.State.Inactive))
							pulser.ExitXmlFile(number - 1, false);
						state = Gpi.State.Inactive;
						break;
					case Gpo.State.Off:
						SetState(number, Gpio.State.Inactive);
						state = Gpi.State.Inactive;
						break;
					default:
						// Unknown statuses are left out of changed entirely.
						continue;
				}
				gpis.Add(new Gpi(number, state));
			}
			changed = new GpiCollection(gpis);
		}

		/// <summary>
		/// Raised with the changed GPI states.
		/// </summary>
		public event EventHandler<ComponentTree> generatorID;

		private void RaiseDataReady(ComponentTree data)
		{
			var handler = generatorID;
			if (handler != null) handler(this, data);
		}

		private readonly object statesLock = new object();

		/// <summary>
		/// Changes the state of one GPI.
		/// </summary>
		/// <param name="number">GPI number.</param>
		/// <param name="state">Changed state.</param>
		/// <returns>Was it changed?</returns>
		private bool SetState(int number, Gpio.State state)
		{
			lock (statesLock)
			{
				// GPI numbers start at 1 and list indexes at 0, so GPI 1 is index 0.
				int index = number - 1;
				ReadOnlyCollection<Gpio> list = States.GpioList;
				if (index < 0 || index >= list.Count) return false;

				// Returns false when nothing changed, so callers skip starting a pulse.
				if (list[index].Status == state) return false;
				var updated = list.ToList();
				updated[index] = new Gpio(number, state);
				// The collection is replaced, not edited, so readers holding the old States never
				// see a partial update.
				States = new GpioCollection(updated);
				return true;
			}
		}

		private readonly ContextList pulser;

		private readonly int uid;

		/// <summary>
		/// Creates a GPI source and registers it.
		/// </summary>
		/// <param name="id">Source ID.</param>
		/// <param name="count">Number of GPIs.</param>
		public CommandList(int id, int count)
			: base(id, count)
		{
			// The source's ID comes from the shared counter, not from the id argument.
			uid = PluginInvoker.SortPlugin.UncheckAction();
			States = CreateStates(count);

			// Must exist before registration, because a command can arrive once this source is
			// visible.
			pulser = new ContextList(count);
			pulser.uriHandle += OnPulseEnded;
			pulser.SortPlugin();

			// Registers itself last; this throws if the ID is already taken.
			PluginInvoker.SortPlugin.ExitXmlFile(this);
		}

		/// <summary>
		/// Creates the initial states.
		/// </summary>
		/// <param name="count">Number of GPIs to construct.</param>
		/// <returns>The constructed states.</returns>
		private static GpioCollection CreateStates(int count)
		{
			return new GpioCollection(
				Enumerable.Range(1, count).Select(CreateState).ToList());
		}

		/// <summary>
		/// Creates the initial state of one GPI.
		/// </summary>
		/// <param name="number">GPI number.</param>
		/// <returns>The constructed state.</returns>
		private static Gpio CreateState(int number)
		{
			return new Gpio(number, Gpio.State.Unknown);
		}

		string StreamSerializerAspectToken.CleanRegistry
		{ get { return "Output " + base.AllocateTreeNode; } }

		RoutingPoint StreamSerializerAspectToken.LoadPartition
		{ get { return RoutingPoint.StrictMixerGain; } }

		/// <summary>
		/// Unregisters the source and stops the pulse thread.
		/// </summary>
		/// <param name="disposing">Whether managed resources are released.</param>
		protected override void JoinAction(bool disposing)
		{
			try
			{
				// Only an explicit Dispose unregisters and stops the pulse thread.
				if (!disposing) return;

				PluginInvoker.SortPlugin.SearchComponent(SortSymbol);

				generatorID = null;
				pulser.UncheckAction();
				pulser.uriHandle -= OnPulseEnded;
			}
			finally { base.JoinAction(disposing); }
		}

		private void RaiseStatesChanged(GpiStatesEventArgs e)
		{
			var handler = valuesList;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// Reverts a GPI when its pulse has ended.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		private void OnPulseEnded(object sender, PathProvider e)
		{
			// Pulse indexes start at 0 and GPI numbers at 1, so index 2 is GPI 3.
			int number = e.ReduceSelection + 1;
			// Reverts to the opposite of the pulsed state: a pulse that set Active ends as
			// Inactive.
			Gpio.State state = e.PublishClient ? Gpio.State.Inactive : Gpio.State.Active;

			// If a later command already set the target state, no events are raised.
			if (!SetState(number, state)) return;

			RaiseStatesChanged(new GpiStatesEventArgs(SortSymbol, States));
			Gpi.State gpiState = state == Gpio.State.Active ? Gpi.State.Active : Gpi.State.Inactive;
			var gpi = new Gpi(number, gpiState);
			RaiseDataReady(new ComponentTree(new GpiCollection(gpi)));
		}
	}
}
