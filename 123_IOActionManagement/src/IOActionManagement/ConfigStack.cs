/*
 * Routes timecode, MIDI and GPI input actions to three shared per-kind stores and hands out their
 * ids. A new action gets an id from a descending counter and goes to the store chosen by the
 * runtime type of its settings; later calls find the store again by asking each one whether it
 * holds the id. An edit removes the old entry and registers a rebuilt action under the same id
 * with the old fire handler. Unknown kinds are logged and yield null or nothing.
 */
using System;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
	/// <summary>
	/// Keeps track of timecode, MIDI and GPI input actions.<br/>
	/// The static ConfigStack class keeps track of the actions and provides an interface to the actions.
	/// </summary>
	public static class ConfigStack
	{
	   #region Private

		/// <summary>
		/// NoAction marks settings of no known type or an id held by no store.
		/// </summary>
		enum ActionKind
		{
			NoAction,
			TimecodeAction,
			MidiAction,
			GpiAction
		}

		/// <summary>
		/// Finds the action by id in whichever store holds it; an id that no store reports holding
		/// logs an error and returns null.
		/// </summary>
		public static InputAction ReduceSelection(int actionId)
		{
			var inputType = GetActionType(actionId);
			switch (inputType)
			{
				case ActionKind.TimecodeAction:
					return SelectionCollection.QuoteDeployment.SelectIcon(actionId);
				case ActionKind.MidiAction:
					return ActivatorConverter.QuoteDeployment.SelectIcon(actionId);
				case ActionKind.GpiAction:
					return ConfigDesigner.QuoteDeployment.SelectIcon(actionId);
				default:
					Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"Unknown type of input action {0}", inputType);
					return null;
			}
		}

		/// <summary>
		/// Even when the settings type is unknown and null is returned, an id has already been
		/// taken from the counter.
		/// </summary>
		public static InputAction PublishClient(InputActionEventArgs args, InputAction.FireHandler handler)
		{
			if (args == null)
				throw new ArgumentNullException("args");

			var actionId = NextActionId();
			var specificType = GetActionType(args);
			switch (specificType)
			{
				case ActionKind.TimecodeAction:
					{
						// The cast cannot yield null here because the kind was chosen by the same
						// type test.
						var action = CreateAction(actionId, args as TimecodeInputActionEventArgs, handler);
						SelectionCollection.QuoteDeployment.ClearPlugin(action);
						return action;
					}
				case ActionKind.MidiAction:
					{
						var action = CreateAction(actionId, args as MidiInputActionEventArgs, handler);
						ActivatorConverter.QuoteDeployment.ClearPlugin(action);
						return action;
					}
				case ActionKind.GpiAction:
					{
						var action = CreateAction(actionId, args as GpioInputActionEventArgs, handler);
						ConfigDesigner.QuoteDeployment.ClearPlugin(action);
						return action;
					}
				default:
					Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"Add: unknown type of input action {0}", args);
					return null;
			}
		}

		/// <summary>
		/// Removing an id that no store holds only logs an error.
		/// </summary>
		public static void BatchBuildTemplate(int actionId)
		{
			var specificType = GetActionType(actionId);
			switch (specificType)
			{
				case ActionKind.TimecodeAction:
					SelectionCollection.QuoteDeployment.QuoteStub(actionId);
					return;
				case ActionKind.MidiAction:
					ActivatorConverter.QuoteDeployment.QuoteStub(actionId);
					return;
				case ActionKind.GpiAction:
					ConfigDesigner.QuoteDeployment.QuoteStub(actionId);
					return;
				default:
					Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"Delete: unknown type of input action {0}", GetActionType(actionId));
					return;
			}
		}

		/// <summary>
		/// The kind comes from the new settings, so only the store for that kind is searched; if
		/// that store yields no handler for this id, nothing is rebuilt and null is returned.
		/// Otherwise the old entry is removed before the rebuilt action is added under the same id.
		/// </summary>
		public static InputAction SortPlugin(int actionId, InputActionEventArgs args)
		{
			InputAction.FireHandler handler;
			var specificType = GetActionType(args);
			switch (specificType)
			{
				case ActionKind.TimecodeAction:
					{
						SelectionCollection.QuoteDeployment.QuoteStub(actionId, out handler);
						if (handler != null)
						{
							var action = CreateAction(actionId, args as TimecodeInputActionEventArgs, handler);
							SelectionCollection.QuoteDeployment.ClearPlugin(action);
							return action;
						}
						break;
					}
				case ActionKind.MidiAction:
					{
						ActivatorConverter.QuoteDeployment.QuoteStub(actionId, out handler);
						if (handler != null)
						{
							var action = CreateAction(actionId, args as MidiInputActionEventArgs, handler);
							ActivatorConverter.QuoteDeployment.ClearPlugin(action);
							return action;
						}
						break;
					}
				case ActionKind.GpiAction:
					{
						ConfigDesigner.QuoteDeployment.QuoteStub(actionId, out handler);
						if (handler != null)
						{
							var action = CreateAction(actionId, args as GpioInputActionEventArgs, handler);
							ConfigDesigner.QuoteDeployment.ClearPlugin(action);
							return action;
						}
						break;
					}
				default:
					Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"Edit: unknown type of input action {0}", args);
					break;
			}
			return null;
		}

		/// <summary>
		/// Sets the Armed flag in place on the stored action; an unknown id changes nothing.
		/// </summary>
		public static void UncheckAction(int actionId, bool armed)
		{
			var action = ReduceSelection(actionId);
			if (action != null)
				action.Armed = armed;
		}

		/// <summary>
		/// Same as UncheckAction, but for the OneShot flag.
		/// </summary>
		public static void ExitXmlFile(int actionId, bool oneShot)
		{
			var action = ReduceSelection(actionId);
			if (action != null)
				action.OneShot = oneShot;
		}

		/// <summary>
		/// Tests run timecode, then MIDI, then GPI; anything else, including null, maps to
		/// NoAction.
		/// </summary>
		static ActionKind GetActionType(InputActionEventArgs args)
		{
			if (args is TimecodeInputActionEventArgs)
				return ActionKind.TimecodeAction;
			if (args is MidiInputActionEventArgs)
				return ActionKind.MidiAction;
			return args is GpioInputActionEventArgs ? ActionKind.GpiAction : ActionKind.NoAction;
		}

		/// <summary>
		/// Asks the timecode store, then MIDI, then GPI; the first store holding the id decides the
		/// kind.
		/// </summary>
		static ConfigStack.ActionKind GetActionType(int actionId)
		{
			if (SelectionCollection.QuoteDeployment.ExtractTextFile(actionId))
				return ConfigStack.ActionKind.TimecodeAction;
			if (ActivatorConverter.QuoteDeployment.ExtractTextFile(actionId))
				return ConfigStack.ActionKind.MidiAction;
			return ConfigDesigner.QuoteDeployment.ExtractTextFile(actionId) ? ConfigStack.ActionKind.GpiAction: ConfigStack.ActionKind.NoAction;
		}

		/// <summary>
		/// Ids count down from int.MaxValue: the first call returns 2147483647, the next
		/// 2147483646.
		/// </summary>
		static int actionCounter = int.MaxValue;
		
		static int NextActionId()
		{
			return actionCounter--;
		}

		static readonly SeverityTraceSource Log = new SeverityTraceSource("InputActionManager", System.Diagnostics.SourceLevels.All, true, false);

		#endregion Private

		/// <summary>
		/// Each CreateAction overload copies the kind-specific settings and the Armed and OneShot
		/// flags into a new action bearing the given id and handler.
		/// </summary>
		static TimecodeInputAction CreateAction(int actionId, TimecodeInputActionEventArgs settings, InputAction.FireHandler fireHandler)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");

			return new TimecodeInputAction(actionId, settings.Timecode, fireHandler, settings.Armed, settings.OneShot);
		}

		static MidiInputAction CreateAction(int actionId, MidiInputActionEventArgs settings, InputAction.FireHandler fireHandler)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");

			return new MidiInputAction(actionId, settings.Message, fireHandler, settings.Armed, settings.OneShot, settings.RespondToAllChannels);
		}

		static GpiInputAction CreateAction(int actionId, GpioInputActionEventArgs settings, InputAction.FireHandler fireHandler)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");

			return new GpiInputAction(actionId, settings.Message, fireHandler, settings.Armed, settings.OneShot);
		}

	}
}
