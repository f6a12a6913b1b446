/*
 * Gives static access to output actions of three kinds, each kept in its own store:
 * MidiOutputActionMonitor.Instance for MIDI, VectorTokenDriveConverter.ListMemory for GPI and
 * BookmarkTypeDriveConverter.ListMemory for event actions. A uid's kind is found by asking each
 * store through InsertEmulator. A new action's kind comes from the runtime type of its settings.
 * Create builds an action under a fresh uid and stores it with ReplacePage, Delete calls
 * UpdateStub on the store that holds the uid, and Edit rebuilds an action under an existing uid.
 */
using System;
using System.Threading;
using IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
	public static class OutputActionManager
	{
		/// <summary>
		/// The next uid to hand out. NextActionNumber decrements it atomically, so uids run
		/// Int32.MaxValue, Int32.MaxValue - 1 and so on downward.
		/// </summary>
		private static int actionNumber = Int32.MaxValue;
		/// <summary>
		/// None means either that no store holds the uid or that the settings are none of the three
		/// known types.
		/// </summary>
		private enum ActionType { None, MIDI, GPI, Event }

		/// <summary>
		/// Finds the store holding the uid and returns that store's CopyCondition result, or null
		/// when no store holds it.
		/// </summary>
		public static OutputAction GetInputAction(int uid)
		{
			switch (GetActionType(uid))
			{
				case ActionType.MIDI:
					return MidiOutputActionMonitor.Instance.CopyCondition(uid);
				case ActionType.GPI:
					return VectorTokenDriveConverter.ListMemory.CopyCondition(uid);
				case ActionType.Event:
					return BookmarkTypeDriveConverter.ListMemory.CopyCondition(uid);
			}
			return null;
		}

		/// <summary>
		/// Throws on null args. Settings of an unknown type return null, store nothing and consume
		/// no uid.
		/// </summary>
		public static OutputAction Create(OutputActionEventArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}
			OutputAction outputAction = null;
			switch (GetActionType(args))
			{
				case ActionType.MIDI:
					outputAction = CreateAction(NextActionNumber(), args as MidiOutputActionEventArgs);
					// A MIDI action is null when its message is null, and then nothing is stored.
					// The GPI and event cases need no such check because their CreateAction never
					// returns null.
					if (outputAction != null)
					{
						MidiOutputActionMonitor.Instance.ReplacePage((MidiOutputAction)outputAction);
					}
					break;
				case ActionType.GPI:
					outputAction = CreateAction(NextActionNumber(), args as GpioOutputActionEventArgs);
					VectorTokenDriveConverter.ListMemory.ReplacePage((GpiOutputAction)outputAction);
					break;
				case ActionType.Event:
					outputAction = CreateAction(NextActionNumber(), args as EventOutputActionEventArgs);
					BookmarkTypeDriveConverter.ListMemory.ReplacePage((EventOutputAction)outputAction);
					break;
			}
			return outputAction;
		}

		public static void Delete(int uid)
		{
			switch (GetActionType(uid))
			{
				case ActionType.MIDI:
					MidiOutputActionMonitor.Instance.UpdateStub(uid);
					break;
				case ActionType.GPI:
					VectorTokenDriveConverter.ListMemory.UpdateStub(uid);
					break;
				case ActionType.Event:
					BookmarkTypeDriveConverter.ListMemory.UpdateStub(uid);
					break;
			}
		}

		/// <summary>
		/// The kind comes from args, not from uid; an old entry held in another store is removed
		/// first.
		/// </summary>
		public static OutputAction Edit(int uid, OutputActionEventArgs args)
		{
			ActionType actionType = GetActionType(args);
			// Example: a uid held by the MIDI store, edited with GPIO settings, has uid kind MIDI
			// and args kind GPI, so Delete removes the MIDI entry before the GPI action is stored.
			// Settings of an unknown type delete nothing and fall through to return null.
			if (actionType != ActionType.None && GetActionType(uid) != actionType)
			{
				Delete(uid);
			}
			switch (actionType)
			{
				case ActionType.MIDI:
					// This is the same call Delete uses, and it clears any entry under the uid so
					// that ReplacePage stores the rebuilt action under the same uid.
					MidiOutputActionMonitor.Instance.UpdateStub(uid);
					MidiOutputAction midiOut = CreateAction(uid, args as MidiOutputActionEventArgs);
					// With a null MIDI message the old entry stays cleared and null is returned.
					if (midiOut != null)
					{
						MidiOutputActionMonitor.Instance.ReplacePage(midiOut);
					}
					return midiOut;
				case ActionType.GPI:
					VectorTokenDriveConverter.ListMemory.UpdateStub(uid);
					GpiOutputAction gpiOut = CreateAction(uid, args as GpioOutputActionEventArgs);
					VectorTokenDriveConverter.ListMemory.ReplacePage(gpiOut);
					return gpiOut;
				case ActionType.Event:
					BookmarkTypeDriveConverter.ListMemory.UpdateStub(uid);
					EventOutputAction eventOut = CreateAction(uid, args as EventOutputActionEventArgs);
					BookmarkTypeDriveConverter.ListMemory.ReplacePage(eventOut);
					return eventOut;
			}
			return null;
		}

		public static void SetArmed(int uid, bool armed)
		{
			// A uid that no store holds makes this a no-op.
			OutputAction outputAction = GetInputAction(uid);

			if (outputAction != null)
			{
				outputAction.Armed = armed;
			}
		}

		public static void SetOneShot(int uid, bool oneShot)
		{
			OutputAction outputAction = GetInputAction(uid);

			if (outputAction != null)
			{
				outputAction.OneShot = oneShot;
			}
		}

		/// <summary>
		/// An is check is false for null, so null args yields None.
		/// </summary>
		private static ActionType GetActionType(OutputActionEventArgs args)
		{
			if (args is MidiOutputActionEventArgs)
			{
				return ActionType.MIDI;
			}
			if (args is GpioOutputActionEventArgs)
			{
				return ActionType.GPI;
			}
			if (args is EventOutputActionEventArgs)
			{
				return ActionType.Event;
			}
			return ActionType.None;
		}

		private static ActionType GetActionType(int uid)
		{
			// Stores are asked in MIDI, GPI, event order, so if several hold the uid the first one
			// wins.
			if (MidiOutputActionMonitor.Instance.InsertEmulator(uid))
			{
				return ActionType.MIDI;
			}
			if (VectorTokenDriveConverter.ListMemory.InsertEmulator(uid))
			{
				return ActionType.GPI;
			}
			if (BookmarkTypeDriveConverter.ListMemory.InsertEmulator(uid))
			{
				return ActionType.Event;
			}
			return ActionType.None;
		}

		private static int NextActionNumber()
		{
			// Interlocked.Decrement returns the new value, so adding 1 gives the value before the
			// decrement. The first call returns Int32.MaxValue and leaves Int32.MaxValue - 1 for
			// the next call.
			return Interlocked.Decrement(ref OutputActionManager.actionNumber) + 1;
		}

		private static MidiOutputAction CreateAction(int uid, MidiOutputActionEventArgs settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			// A null message yields no action instead of an exception, so Create and Edit store
			// nothing.
			if (settings.Message == null)
			{
				return null;
			}
			return new MidiOutputAction(uid, settings.Message, settings.Armed, settings.OneShot, settings.SendToAllChannels);
		}

		private static GpiOutputAction CreateAction(int uid, GpioOutputActionEventArgs settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			// Unlike the MIDI overload, a null message is not checked here and is passed on.
			return new GpiOutputAction(uid, settings.Message, settings.Armed, settings.OneShot);
		}

		private static EventOutputAction CreateAction(int uid, EventOutputActionEventArgs settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			return new EventOutputAction(uid, settings.Message, settings.Armed, settings.OneShot);
		}
	}
}
