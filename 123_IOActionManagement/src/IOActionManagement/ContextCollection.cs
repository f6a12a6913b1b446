/*
 * Keeps at most one active input action per manager and fires it when matching data arrives on a
 * port; the GPI manager here listens on a GPI port. Setup, edit and removal go through
 * ConfigStack, which also keeps the action in a shared per-kind store under its id. One lock keeps
 * setup, removal, firing and disposal from overlapping.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
	/// <summary>
	/// Base manager for input actions.<br/>
	/// Sets up, edits and removes the currently active input action and fires it on matching input data.
	/// </summary>
	public abstract class ContextCollection
		: DirectorySite<InputAction, PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs>
	{
		#region Private

		InputAction action;

		readonly object syncRootCollections = new object();

		#endregion Private

		#region Construction, destruction

		protected ContextCollection(InputAction.FireHandler fireHandler) 
		{ 
			FireHandler = fireHandler; 
		}

		#endregion Construction, destruction

		/// <summary>
		/// Handler given to each newly created action; cleared on dispose, after which setup is
		/// refused.
		/// </summary>
		InputAction.FireHandler sessionCache;

		InputAction.FireHandler FireHandler
		{
			get { return sessionCache; }
			set { sessionCache = value; }
		}

		/// <summary>
		/// Currently active input action - if any.
		/// </summary>
		public sealed override InputAction SearchComponent { get { return action; } }
		#region Protected

		/// <summary>
		/// The communication port the input action manager is managing.<br/>
		/// The property is satisfied by deriving classes.<br/>
		/// 
		/// It must return the specific input signals source that the derived class (input action manager) is managing.
		/// </summary>
		internal abstract ActionContextAspectToken SortVector { get; }
		#endregion Protected

		void UpdateTable(InputAction action_)
		{
			action = action_;
		}

		#region IOActionManager

		/// <summary>
		/// Bad arguments throw before the lock is taken.
		/// </summary>
		public sealed override bool UncheckRegistry(PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs inputActionEventArgs)
		{
			if (inputActionEventArgs == null)
				throw new ArgumentNullException("inputActionSettings");
			if (!ShowDevice(inputActionEventArgs))
				throw new ArgumentException("Can not process " + inputActionEventArgs.GetType());

			bool processed;
			lock (syncRootCollections)
			{
				// A null handler, as after dispose, makes the call return false without creating
				// or changing anything.
				if (FireHandler == null)
					processed = false;
				else
				{
					// The first call creates an action with this manager's handler; later calls
					// rebuild the current one under its id with its stored handler. Whatever comes
					// back, null included, becomes the active action.
					UpdateTable(SearchComponent == null
									? ConfigStack.PublishClient(inputActionEventArgs, FireHandler)
									: ConfigStack.SortPlugin(SearchComponent.Uid, inputActionEventArgs));
					processed = true;
				}
			}
			return processed;
		}

		public override bool SaveStub()
		{
			bool processed;
			lock (syncRootCollections)
				processed = RemoveAction();
			return processed;
		}
		#endregion IOActionManager

		#region Private

		/// <summary>
		/// Callers hold the lock; the entry is deleted from the shared store before the local
		/// reference is cleared.
		/// </summary>
		bool RemoveAction()
		{
			if (SearchComponent == null)
				return false;
			ConfigStack.BatchBuildTemplate(SearchComponent.Uid);
			UpdateTable(null);
			return true;
		}

		/// <summary>
		/// Fire runs while the lock is held, so it cannot overlap an edit or removal of the same
		/// action.
		/// </summary>
		protected void ShowDatabase(InputDataEventArgs inputDataEventArgs)
		{
			lock (syncRootCollections)
			{
				if (SearchComponent == null) 
					return;
				if (SearchComponent.ShouldFire(inputDataEventArgs.Data)) 
					SearchComponent.Fire(inputDataEventArgs);
			}
		}

		/// <summary>
		/// Only an explicit Dispose does work: clearing the handler first blocks new setups, then
		/// the active action is removed.
		/// </summary>
		protected override void ReplaceToolbar(bool dispose)
		{
			try
			{
				if (!dispose)
					return;
				lock (syncRootCollections)
				{
					FireHandler = null;
					RemoveAction();
				}
			}
			finally { base.ReplaceToolbar(dispose); }
		}

		#endregion Private
	}

	/// <summary>
	/// Manager for GPI input actions.<br/>
	/// Fires the active action on matching input from the GPI port on device.
	/// </summary>
	internal sealed class DialogScope
		: ContextCollection
	{
		#region Private

		public const int GpiSignalType = 12;

		PRIRORA.GpiIO.ViewQueue gpiSignalDest;

		#endregion Private
		#region Construction, destruction

		/// <summary>
		/// The port raises optionsID for incoming GPI data, and each event is passed on to
		/// ShowDatabase.
		/// </summary>
		public DialogScope(int deviceId, InputAction.FireHandler fireHandler)
			: base(fireHandler)
		{
			GpiSignalDest = new PRIRORA.GpiIO.ViewQueue(deviceId + 1, GpiSignalType);
			GpiSignalDest.optionsID += OnGpiInput;
		}

		#endregion Construction, destruction

		PRIRORA.GpiIO.ViewQueue GpiSignalDest
		{
			get { return gpiSignalDest; }
			set { gpiSignalDest = value; }
		}
		#region Protected

		internal override ActionContextAspectToken SortVector { get { return GpiSignalDest; } }
		#endregion Protected

		#region ContextManager<InputAction, TimecodeInputActionEventArgs, IInputSignalsSource>

		public override bool ShowDevice(PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs parameters) { return parameters is PRIRORA.NetworkTypes.InputActionLib.GpioInputActionEventArgs; }
		#endregion ContextManager<InputAction, InputActionSettings, InputDataEventArgs, IInputSignalsSource>

		#region Private

		void OnGpiInput(object sender, PRIRORA.GpiIO.ComponentTree e)
		{
			ShowDatabase(e);
		}

		/// <summary>
		/// Unsubscribes and disposes the port first; the base then clears the handler and removes
		/// the active action.
		/// </summary>
		protected override void ReplaceToolbar(bool dispose)
		{
			try
			{
				if (!dispose)
					return;
				var gpi = GpiSignalDest;
				if (gpi != null)
				{
					gpi.optionsID -= OnGpiInput;
					((ProjectTypeAspectToken)gpi).Dispose();
					GpiSignalDest = null;
				}
			}
			finally { base.ReplaceToolbar(dispose); }
		}

		#endregion Private
	}
}
