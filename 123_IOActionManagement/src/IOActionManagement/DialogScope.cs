/*
 * Manages the MIDI side of a device: one class fires the active MIDI input action on data from a
 * MIDI input port, the other sends MIDI output action settings to a MIDI output port when its
 * action fires. Each opens its port in the constructor and, during an explicit Dispose, disposes
 * it and sets it to null before the base class cleanup runs.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
	/// <summary>
	/// Manager for MIDI input actions.<br/>
	/// Fires the active action on matching input from the MIDI port on device.<br/>
	/// </summary>
	internal sealed class BookmarkSettings
		: ContextCollection
	{
		#region Private

		MidiIO.AssemblyService previousHandler;

		#endregion Private
		#region Construction, destruction

		/// <summary>
		/// Incoming MIDI data arrives through wrapperToken and goes on to ShowDatabase, which fires
		/// the active action if it matches.
		/// </summary>
		public BookmarkSettings(int deviceId, InputAction.FireHandler fireHandler)
			: base(fireHandler)
		{
			MidiSignalDest = new MidiIO.AssemblyService(deviceId + 1);
			MidiSignalDest.wrapperToken += OnMidiInput;
		}

		#endregion Constructtion, destruction

		MidiIO.AssemblyService MidiSignalDest
		{
			get { return previousHandler; }
			set { previousHandler = value; }
		}
		#region Protected

		internal override ActionContextAspectToken SortVector { get { return MidiSignalDest; } }
		#endregion Protected

		#region InputActionManager<TimecodeInputAction, TimecodeInputActionEventArgs, IInputSignalsSource>

		/// <summary>
		/// Only MIDI input settings pass; UncheckRegistry throws for anything else.
		/// </summary>
		public override bool ShowDevice(PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs parameters) { return parameters is PRIRORA.NetworkTypes.InputActionLib.MidiInputActionEventArgs; }
		#endregion InputActionManager<TimecodeInputAction, TimecodeInputActionEventArgs, Gpi>

		#region Private

		void OnMidiInput(object sender, MidiIO.CommandToken e)
		{
			ShowDatabase(e);
		}
		/// <summary>
		/// Unsubscribing before disposal stops further input from reaching this manager; the base
		/// then removes the active action.
		/// </summary>
		protected override void ReplaceToolbar(bool dispose)
		{
			try
			{
				if (!dispose)
					return;
				var midi = MidiSignalDest;
				if (midi != null)
				{
					midi.wrapperToken -= OnMidiInput;
					((ProjectTypeAspectToken)midi).Dispose();
					MidiSignalDest = null;
				}
			}
			finally { base.ReplaceToolbar(dispose); }
		}

		#endregion Private
	}

	/// <summary>
	/// Manager for MIDI output actions.
	/// </summary>
	internal sealed class CommandLoader
		: ToolbarStack
	{
		#region Private

		MidiIO.ActivityInfo activePropStore;

		#endregion Private
		#region Construction, destruction

		public CommandLoader(int deviceId)
		{
			MidiSelriFen = new MidiIO.ActivityInfo(deviceId + 1);
		}

		#endregion Construction, destruction

		MidiIO.ActivityInfo MidiSelriFen
		{
			get { return activePropStore; }
			set { activePropStore = value; }
		}
		#region Protected

		internal override NetworkFactoryAspectToken ClearPlugin { get { return MidiSelriFen; } }
		#endregion Protected

		#region ICommandManager<OutputAction, OutputActionSettings>

		/// <summary>
		/// Runs when the active output action fires; once the port is disposed and nulled, firing
		/// sends nothing.
		/// </summary>
		protected override void QuoteStub(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs args)
		{
			var settings = args as PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs;
			var midi = MidiSelriFen;
			if (midi != null) midi.DeleteAspect(settings);
		}

		public override bool ShowDevice(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs parameters) { return parameters is PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs; }

		/// <summary>
		/// The base call in finally runs ToolbarStack cleanup, which stops the active output
		/// action, even if disposing the port throws.
		/// </summary>
		protected override void ReplaceToolbar(bool dispose)
		{
			try
			{
				if (!dispose)
					return;
				var midi = MidiSelriFen;
				if (midi != null)
				{
					((ProjectTypeAspectToken)midi).Dispose();
					MidiSelriFen = null;
				}
			}
			finally { base.ReplaceToolbar(dispose); }
		}
		#endregion ICommandManager<OutputAction, OutputActionSettings>
	}
}
