/*
 * Keeps at most one active output action per manager and, when that action fires, sends its
 * settings out through a port chosen by the derived class; the GPO manager here writes to a GpiIO
 * command list. Setup, edit and removal go through PageSite, and the manager links itself to the
 * action by setting its DoFire callback. One lock guards the active action; the send itself runs
 * outside it.
 */
using System;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
	/// <summary>
	/// Base manager for output actions.<br/>
	/// Sets up, edits and removes the currently active output action and sends its settings to the output port when it fires.
	/// </summary>
	public abstract class ToolbarStack
		:
		DirectorySite <PRIRORA.TalbeVik.OutputActionLib.OutputAction, PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs>
	{
		#region Private

		PRIRORA.TalbeVik.OutputActionLib.OutputAction action;

		readonly object syncRootCollections = new object();

		#endregion Private

		protected ToolbarStack()
		{
		}

		/// <summary>
		/// The output signals destination that the derived class is managing.
		/// </summary>
		internal abstract NetworkFactoryAspectToken ClearPlugin { get; }

		/// <summary>
		/// Sends the settings of a fired output action to the output port.
		/// </summary>
		protected abstract void QuoteStub(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs args);

		/// <summary>
		/// Currently active output action - if any.<br/>
		/// </summary>
		public sealed override PRIRORA.TalbeVik.OutputActionLib.OutputAction SearchComponent { get { return action; } }

		void SetAction(PRIRORA.TalbeVik.OutputActionLib.OutputAction val)
		{
			action = val;
		}

		#region IDisposable
		#endregion IDisposable

		#region OutputActionManager<OutputAction, OutputActionEventArgs>

		/// <summary>
		/// Unlike the input manager, there is no handler check, so a call that passes validation
		/// always returns true.
		/// </summary>
		public sealed override bool UncheckRegistry(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs outputActionEventArgs)
		{
			if (outputActionEventArgs == null)
				throw new ArgumentNullException("outputActionEventArgs");
			if (!ShowDevice(outputActionEventArgs))
				throw new ArgumentException("Can not process " + outputActionEventArgs.GetType());

			bool processed;
			lock (syncRootCollections)
			{
				// With no active action the settings go to PageSite.ReduceSelection; otherwise to
				// PageSite.BatchBuildTemplate with the current Uid. DoFire is then set on whatever
				// comes back so firing reaches OnDoFire.
				SetAction(SearchComponent == null
								? PageSite.ReduceSelection(outputActionEventArgs)
								: PageSite.BatchBuildTemplate(SearchComponent.Uid, outputActionEventArgs));
				if (SearchComponent != null)
					SearchComponent.DoFire = OnDoFire;
				processed = true;
			}
			return processed;
		}

		/// <summary>
		/// Stops/undoes the current output action, if any.
		/// </summary>
		public override bool SaveStub()
		{
			bool processed;
			lock (syncRootCollections)
			{
				if (SearchComponent == null)
					processed = false;
				else
				{
					// DoFire is detached before removal so the removed action can no longer
					// trigger a send from this manager.
					SearchComponent.DoFire = null;
					PageSite.PublishClient(SearchComponent.Uid);
					SetAction(null);
					processed = true;
				}
			}

			return processed;
		}

		/// <summary>
		/// Reads the active action and its settings under the lock, then sends outside it, so a
		/// slow port write does not hold up setup or removal; nothing is sent when either is null.
		/// </summary>
		void OnDoFire(int actionId)
		{
			PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs args;
			PRIRORA.TalbeVik.OutputActionLib.OutputAction action;
			lock (syncRootCollections)
			{
				action = this.action;
				if (action == null)
					return;
				args = action.Settings;
				if (args == null)
					return;
			}

			QuoteStub(args);
		}
		#endregion OutputActionManager<OutputAction, OutputActionEventArgs>

		#region Private

		/// <summary>
		/// An explicit Dispose stops the active action; the finalizer path does nothing here.
		/// </summary>
		protected override void ReplaceToolbar(bool dispose)
		{
			try
			{
				if (dispose)
					SaveStub();
			}
			finally { base.ReplaceToolbar(dispose); }
		}

		#endregion Private
	}

	/// <summary>
	/// Manager for GPO output actions.
	/// </summary>
	internal sealed class TextFileDictionary
		:
		ToolbarStack
	{
		#region Private

		public const int GpiSignalType = 12;
		#endregion Private

		#region Construction, destruction

		public TextFileDictionary(int deviceId)
		{
			GpiSelriFen = new PRIRORA.GpiIO.CommandList(deviceId + 1, GpiSignalType);
		}

		#endregion Construction, destruction
		PRIRORA.GpiIO.CommandList gpiSelriFen;

		PRIRORA.GpiIO.CommandList GpiSelriFen
		{
			get { return gpiSelriFen; }
			set { gpiSelriFen = value; }
		}

		internal override NetworkFactoryAspectToken ClearPlugin { get { return GpiSelriFen; } }
		#region OutputActionManager<OutputAction, OutputActionEventArgs>

		/// <summary>
		/// Only the Message of the GPIO settings is written to the command list, and only while the
		/// port is still open.
		/// </summary>
		protected override void QuoteStub(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs args)
		{
			var actionArgs = args as PRIRORA.NetworkTypes.OutputActionLib.GpioOutputActionEventArgs;
			var gpi = GpiSelriFen;
			if (gpi != null) gpi.DeleteAspect(actionArgs.Message);
		}

		public override bool ShowDevice(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs parameters) { return parameters is PRIRORA.NetworkTypes.OutputActionLib.GpioOutputActionEventArgs; }

		/// <summary>
		/// The command list is disposed and nulled before the base stops the active action.
		/// </summary>
		protected override void ReplaceToolbar(bool dispose)
		{
			try
			{
				if (!dispose)
					return;
				var gpi = GpiSelriFen;
				if (gpi != null)
				{
					((ProjectTypeAspectToken)gpi).Dispose();
					GpiSelriFen = null;
				}
			}
			finally { base.ReplaceToolbar(dispose); }
		}
		#endregion OutputActionManager<OutputAction, OutputActionEventArgs>
	}
}
