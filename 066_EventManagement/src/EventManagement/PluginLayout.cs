/*
 * Each concrete class here is an event source that turns one kind of input into the inherited
 * RebuildNetwork value. The inputs are the firing of an allocated output action, the display
 * changes of assigner controls, a GPI input, or a matching MIDI message. Settings arrive either
 * from a stored protobuf payload (FormatDialog) or from editor settings (DisconnectEditor), and
 * GenerateOutline and ClearMenu export the same values back in those two forms. DeployAspect hooks
 * the input and DisposeWindow unhooks it, while RemoveResource feeds a synthetic input through the
 * same handler. AspectList and EmulatorConverter redeploy when settings change; ConfigToken and
 * ProjectSite only store them, because their handlers read the fields on every event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.GpioLib;

namespace EventManagement
{
	/// <summary>
	/// Adds no members itself; it only passes the two constructor values to the base and hosts the
	/// shared payload base type.
	/// </summary>
	public abstract class PluginLayout : DockingPaneLoader
	{
		protected PluginLayout (int byteCache, int syncObjectCache) : base (byteCache, syncObjectCache)
		{
		}

		#region Nested type: Settings

		/// <summary>
		/// Base class for all persistence payloads.
		/// </summary>
		[ProtoContract]
		[ProtoInclude (100, typeof (AspectList.QueueEventArgs))]
		[ProtoInclude (101, typeof (EmulatorConverter.SolutionCollection))]
		[ProtoInclude (102, typeof (ConfigToken.AssistantFactory))]
		[ProtoInclude (103, typeof (ProjectSite.DiskConverter))]
		[ProtoInclude (104, typeof (NodeType.ClientProvider))]
		public abstract class ImageInfo : BookmarkConverter
		{
			/// <summary>
			/// Parameterless so protobuf-net can create payloads while deserializing; the
			/// ProtoInclude tags 100 to 104 above are how a stored payload finds its derived type,
			/// so changing or reusing a tag breaks reading earlier data.
			/// </summary>
			protected ImageInfo ()
			{
			}

			protected ImageInfo (int byteCache, int syncObjectCache) : base (byteCache, syncObjectCache)
			{
			}
		}

		#endregion
	}

	/// <summary>
	/// Piggybacks on an output action: while deployed, each fire of that action pulses
	/// RebuildNetwork true then false and still reaches the action's own handler.
	/// </summary>
	internal class AspectList : PluginLayout
	{
		/// <summary>
		/// filterInitialized and timerInstance are the two keys passed to AllocatePath; both start
		/// at 0.
		/// </summary>
		protected int          filterInitialized;
		protected int          timerInstance;
		protected OutputAction firstKeywords;
		/// <summary>
		/// Holds the allocated action's own DoFire so it can be chained to and put back by
		/// DisposeWindow.
		/// </summary>
		private   OutputAction.DoFireFn urlMap;

		public AspectList (int byteCache, int syncObjectCache) : base (byteCache, syncObjectCache)
		{
			filterInitialized = 0;
			timerInstance     = 0;
			// Routed through a delegate so both the int path (NavigateStream) and the null path
			// (RemoveResource) reach the same handler.
			valuesID          = UnregisterAspect;
		}

		public int ClearFile
		{
			get { return filterInitialized; }
		}

		public int DisposeOutline
		{
			get { return timerInstance; }
		}

		/// <summary>
		/// Returns null when no IOActionProvider is present, in which case DeployAspect hooks
		/// nothing.
		/// </summary>
		protected OutputAction RegisterView ()
		{
			return null == Singleton<EventManager>.Instance.IOActionProvider
				?	null
				:	Singleton <EventManager>.Instance.IOActionProvider.AllocatePath (filterInitialized, timerInstance);
		}

		/// <summary>
		/// Unhooks any action from an earlier deploy first, so the previous action gets its handler
		/// back before a new one is taken over.
		/// </summary>
		public override void DeployAspect ()
		{
			if (null != firstKeywords)
				DisposeWindow ();

			firstKeywords = RegisterView ();
			if (null != firstKeywords)
			{
				// The original DoFire of the allocated action is captured on each deploy, but never
				// NavigateStream itself, so a redeploy does not loop back into itself.
				if (firstKeywords.DoFire != (OutputAction.DoFireFn) NavigateStream)
					urlMap = firstKeywords.DoFire;
				
				// From here on, every fire of the action goes through valuesID instead of straight
				// to the action's handler.
				firstKeywords.DoFire = NavigateStream;
			}
		}

		/// <summary>
		/// firstKeywords is kept, so a later DeployAspect unhooks it again before allocating.
		/// </summary>
		public override void DisposeWindow ()
		{
			if (null != firstKeywords)
				firstKeywords.DoFire = urlMap;
		}

		/// <summary>
		/// Setting True and then False gives listeners a momentary pulse rather than a held state.
		/// </summary>
		private void JoinDomain ()
		{
			RebuildNetwork = BoolValueEventArgs.True;
			RebuildNetwork = BoolValueEventArgs.False;
		}

		/// <summary>
		/// Only a true request does anything; it pulses through the null path, which skips the
		/// chained handler.
		/// </summary>
		public override void RemoveResource (bool childTo)
		{
			if (childTo)
				valuesID (null);
		}

		private void NavigateStream (int globalSyncObject)
		{
			valuesID (globalSyncObject);
		}

		/// <summary>
		/// The pulse runs as a separate task so the fire path does not wait on RebuildNetwork
		/// listeners; its order relative to the chained call is therefore not fixed.
		/// </summary>
		private void UnregisterAspect (int? globalSyncObject)
		{
			Task.Factory.StartNew (JoinDomain);
			if (null != urlMap && globalSyncObject.HasValue)
				urlMap (globalSyncObject.Value);
		}

		/// <summary>
		/// Rewires only when either key differs; for example, with keys (3, 0), a call with (3, 0)
		/// does nothing, while (3, 1) restores the old action, stores the new keys and hooks the
		/// newly allocated action.
		/// </summary>
		public void UnregisterTextFile (int reservedCheckFn, int byteSession)
		{
			if (filterInitialized != reservedCheckFn || timerInstance != byteSession)
			{
				DisposeWindow ();
				filterInitialized = reservedCheckFn;
				timerInstance     = byteSession;
				DeployAspect ();
			}
		}

		/// <summary>
		/// Payloads of other types are ignored, which leaves the current keys and hook in place.
		/// </summary>
		public override void FormatDialog (BookmarkConverter globalSyncObject, Window syncObjectCache)
		{
			if (globalSyncObject is QueueEventArgs queue)
				UnregisterTextFile (queue.BatchBuildAction, queue.ExitCommand);
		}

		public override void DisconnectEditor (EventModuleSettingsValueEventArgs functionEventArgs)
		{
			if (functionEventArgs is CueEventSourceSettingsValueEventArgs cueEventSource)
				UnregisterTextFile (cueEventSource.CueUniqueId, cueEventSource.OutputActionIndex);
		}

		/// <summary>
		/// Snapshots the two keys together with the base values for storage.
		/// </summary>
		public override BookmarkConverter GenerateOutline () //Serialized class for settings serialization
		{
			return new QueueEventArgs (nextPropStore, syncObjectCache, filterInitialized, timerInstance);
		}

		public override EventModuleSettingsValueEventArgs ClearMenu ()
		{
			CueEventSourceSettingsValueEventArgs retValue = new CueEventSourceSettingsValueEventArgs (nextPropStore, syncObjectCache, filterInitialized, timerInstance);
			return retValue;
		}

		/// <summary>
		/// Set once in the constructor to UnregisterAspect.
		/// </summary>
		private Action<int?> valuesID;

		#region Nested type: LocalIOSettings

		/// <summary>
		/// Stored payload for AspectList; protobuf tags 1 and 2 hold the two keys, and they, not
		/// the field names, must stay stable.
		/// </summary>
		[ProtoContract]
		public class QueueEventArgs : ImageInfo
		{
			public QueueEventArgs ()
			{
			}

			/// <summary>
			/// preprocessFrame becomes BatchBuildAction and jobDisposed becomes ExitCommand, which
			/// FormatDialog passes back to UnregisterTextFile in that order.
			/// </summary>
			public QueueEventArgs (int byteCache, int syncObjectCache, int preprocessFrame, int jobDisposed) :
				base (byteCache, syncObjectCache)
			{
				syncObjectCollection = preprocessFrame;
				idCollection = jobDisposed;
			}

			public int        BatchBuildAction
			{
				get
				{
					return syncObjectCollection;
				}
			}

			public int        ExitCommand
			{
				get
				{
					return idCollection;
				}
			}

			[ProtoMember (1)]
			private readonly  int    syncObjectCollection;
			[ProtoMember (2)]
			private readonly  int    idCollection;
		}

		#endregion
	}

	/// <summary>
	/// Follows one network function through assigner controls: RebuildNetwork is true while at
	/// least one of its controls shows an engaged, held or active state.
	/// </summary>
	internal class EmulatorConverter : PluginLayout
	{
		public EmulatorConverter (int byteCache, int syncObjectCache) : base (byteCache, syncObjectCache)
		{
		}

		/// <summary>
		/// Always tears down the old controls first, so a redeploy never leaves duplicate
		/// subscriptions; nothing is created unless a function id is set with both Regularity and
		/// Location other than None.
		/// </summary>
		public override void DeployAspect ()
		{
			DisposeWindow ();
			if (null != idHandle && idHandle.Regularity != AssignerRegularity.None && idHandle.Location != AssignerFunctionLocation.None)
			{
				int currentRegular = idHandle.Regular;
				// With syncObjectAvailable set, one control is made for every regular of the
				// regularity; otherwise only the function's own regular gets one.
				foreach (int regular in syncObjectAvailable
											?	AssignerRegularityHelper.AllRegulars (idHandle.Regularity)
											:	new [] { currentRegular })
				{
					NetworkFunctionId functionId = syncObjectAvailable
														?	new NetworkFunctionId (idHandle.Name, idHandle.Regularity, regular, idHandle.Index, idHandle.Location)
														:	idHandle;
					// The control name is the constant plus the regular, so regular 2 gives
					// "FunctionEventSourceHost2", which keeps the controls of one deploy distinct.
					ControlId         id         = new ControlId (outputLength + regular, AssignerRegularity.Bank, nextPropStore, syncObjectCache);
					EventAssignerControl assignerControl = new EventAssignerControl (id);
					assignerControl.DisplayChanged += NavigateMethod;
					Assigner.TheAssigner.AssignById (assignerControl, functionId, idHandle.Location);
					// Kept so DisposeWindow can unsubscribe and destroy exactly the controls this
					// deploy created.
					parentSyncObject.Add (assignerControl);
				}
			}
		}

		/// <summary>
		/// Dropping each id from sessionEnabled as well means a stale active state cannot keep
		/// RebuildNetwork true after redeploy.
		/// </summary>
		public override void DisposeWindow ()
		{
			foreach (EventAssignerControl assignerControl in parentSyncObject)
			{
				sessionEnabled.Remove (assignerControl.Id);
				assignerControl.DisplayChanged -= NavigateMethod;
				assignerControl.PrepareForDestroy ();
			}
			parentSyncObject.Clear ();
		}

		/// <summary>
		/// A switch counts as active when Engaged or Held, an LED when Active, and any other
		/// argument type counts as inactive.
		/// </summary>
		private void NavigateMethod (object sender, ValueEventArgs eventArgs)
		{
			AssignableControl assignable  = sender as AssignableControl;
			bool              activeRegion = false;
			if (eventArgs is SwitchValueEventArgs switchValue)
			{
				if (switchValue.SwitchValue == SwitchEventType.Engaged || switchValue.SwitchValue == SwitchEventType.Held)
					activeRegion = true;
			}
			else if (eventArgs is LedValueEventArgs ledValue)
			{
				if (ledValue.LedStatus == LedStatus.Active)
					activeRegion = true;
			}

			if (assignable != null)
			{
				// Removing before adding keeps at most one entry per control id, so the count
				// equals the number of active controls.
				sessionEnabled.Remove (assignable.Id);
				if (activeRegion)
					sessionEnabled.Add (assignable.Id);
				// The result is an OR over the controls: with A and B both engaged, releasing A
				// keeps True and releasing B as well gives False.
				RebuildNetwork = sessionEnabled.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False;
			}
			else if (sender is EmulatorConverter)
				RebuildNetwork = activeRegion ? BoolValueEventArgs.True : BoolValueEventArgs.False;
		}

		/// <summary>
		/// Uses this as the sender, so the value is set directly from the LED status of
		/// LedValueEventArgs.On or Off without touching the per-control list.
		/// </summary>
		public override void RemoveResource (bool childTo) { NavigateMethod (this, childTo ? LedValueEventArgs.On : LedValueEventArgs.Off); }

		/// <summary>
		/// Both setting paths store the function, display name and regular flag, then redeploy so
		/// the controls match the new settings.
		/// </summary>
		public override void FormatDialog (BookmarkConverter globalSyncObject, Window syncObjectCache)
		{
			if (globalSyncObject is SolutionCollection colorResource)
			{
				idHandle            = colorResource.CleanContext;
				nextLock            = colorResource.ViewComponent;
				syncObjectAvailable         = colorResource.ClearContext;
				DeployAspect ();
			}
		}

		public override void DisconnectEditor (EventModuleSettingsValueEventArgs functionEventArgs)
		{
			if (functionEventArgs is FunctionEventSourceSettingsValueEventArgs resourceEditor)
			{
				idHandle            = resourceEditor.FunctionId;
				nextLock            = resourceEditor.DisplayName;
				syncObjectAvailable         = resourceEditor.IgnoreRegular;
				DeployAspect ();
			}
		}

		public override BookmarkConverter GenerateOutline () //Serialized class for settings serialization
		{
			return new SolutionCollection (nextPropStore, syncObjectCache, idHandle, nextLock, syncObjectAvailable);
		}

		public override EventModuleSettingsValueEventArgs ClearMenu ()
		{
			FunctionEventSourceSettingsValueEventArgs retValue = new FunctionEventSourceSettingsValueEventArgs (nextPropStore, syncObjectCache, idHandle, nextLock, syncObjectAvailable);
			return retValue;
		}

		/// <summary>
		/// nextLock, the display name, is only stored and exported here; it does not affect which
		/// controls are made.
		/// </summary>
		protected          NetworkFunctionId    idHandle;
		protected          string               nextLock;
		protected          bool                 syncObjectAvailable;
		protected          List<EventAssignerControl> parentSyncObject          = new List<EventAssignerControl> ();
		/// <summary>
		/// Ids of the controls currently active; RebuildNetwork follows whether this list is empty.
		/// </summary>
		protected          List<ControlId>            sessionEnabled = new List<ControlId> ();
		private const string                    outputLength = "FunctionEventSourceHost";

		#region Nested type: LocalReleaseIOSettings

		/// <summary>
		/// Stores the function id as five plain protobuf members, tags 1 to 5, followed by the
		/// display name and the regular flag.
		/// </summary>
		[ProtoContract]
		public class SolutionCollection : ImageInfo
		{
			public SolutionCollection ()
			{
			}

			public SolutionCollection (int byteCache, int syncObjectCache, NetworkFunctionId preprocessFrame, string jobDisposed, bool orderName) :
				base (byteCache, syncObjectCache)
			{
				// A null function id stores a null name with None or 0 for the other parts.
				keywordsMap         = preprocessFrame?.Name;
				filterAvailable     = preprocessFrame?.Regularity ?? AssignerRegularity.None;
				managerToken        = preprocessFrame?.Regular ?? 0;
				propStoreCache      = preprocessFrame?.Index ?? 0;
				messageMap          = preprocessFrame?.Location ?? AssignerFunctionLocation.None;
				containerCollection = jobDisposed;
				sessionInitialized         = orderName;
			}

			/// <summary>
			/// Rebuilds the function id from its parts, returning null whenever the stored name is
			/// null, so an id with a null Name reads back as null.
			/// </summary>
			public NetworkFunctionId CleanContext
			{
				get
				{
					return keywordsMap == null ? null : new NetworkFunctionId (keywordsMap, filterAvailable, managerToken, propStoreCache, messageMap);
				}
			}

			public string   ViewComponent
			{
				get
				{
					return containerCollection;
				}
			}

			public bool     ClearContext
			{
				get
				{
					return sessionInitialized;
				}
			}

			[ProtoMember (1)]
			private readonly  string              keywordsMap;
			[ProtoMember (2)]
			private readonly  AssignerRegularity filterAvailable;
			[ProtoMember (3)]
			private readonly  int                managerToken;
			[ProtoMember (4)]
			private readonly  int                propStoreCache;
			[ProtoMember (5)]
			private readonly  AssignerFunctionLocation         messageMap;
			[ProtoMember (6)]
			private readonly  string              containerCollection;
			[ProtoMember (7)]
			private readonly  bool                sessionInitialized;
		}

		#endregion
	}

	/// <summary>
	/// Turns a GPI input into RebuildNetwork, either toggling it on a press edge or following the
	/// input level, optionally inverted.
	/// </summary>
	internal class ConfigToken : PluginLayout
	{
		/// <summary>
		/// The GPI stream registered with LocalTriggerIORegistry while deployed and returned by
		/// ProcessTextFile.
		/// </summary>
		private PRIRORA.GpiIO.MenuItemStream colorLength;
		private GpiInputAction       firstKeywords;

		public ConfigToken (int byteCache, int syncObjectCache) : base (byteCache, syncObjectCache)
		{
			// Defaults are press-toggle mode, not inverted.
			firstKeywords     = GpiInputAction.Pressed;
			userDataToken = false;
		}

		public override FormSetServerLayout ProcessTextFile ()
		{
			return colorLength;
		}

		public override void DeployAspect ()
		{
			if (null != colorLength)
				DisposeWindow ();
			// A new stream with a count of 1 replaces any earlier one after that one has been
			// deregistered and unsubscribed.
			colorLength = new PRIRORA.GpiIO.MenuItemStream (syncObjectCache, 1);
			colorLength.DoubleIO += ExitComponent;
			LocalTriggerIORegistry.Instance.RegisterRange (new TriggerSlotIORange (SubHostID.Host, nextPropStore) {InsertSymbol = new [] {colorLength}});
		}

		/// <summary>
		/// Deregisters through a freshly built range with the same host, key and stream as the one
		/// registered in DeployAspect.
		/// </summary>
		public override void DisposeWindow ()
		{
			LocalTriggerIORegistry.Instance.DeregisterRange (new TriggerSlotIORange (SubHostID.Host, nextPropStore) {InsertSymbol = new [] {colorLength}});
			colorLength.DoubleIO -= ExitComponent;
		}

		private bool     userDataToken;

		/// <summary>
		/// Only the first GPI in the collection is considered; an empty collection or another data
		/// type changes nothing.
		/// </summary>
		private void ExitComponent (object sender, PRIRORA.GpiIO.PluginEventArgs eventArgs)
		{
			if (eventArgs.Data is GpiCollection collection)
			{
				Gpi firstGpi = collection.GpiList.FirstOrDefault ();
				if (firstGpi != null)
				{
					// In Pressed mode only the press edge passes, On when not inverted and Off
					// when inverted; any other action lets every event through.
					if (firstKeywords != GpiInputAction.Pressed || (userDataToken ? firstGpi.Status == Gpi.State.Off : firstGpi.Status == Gpi.State.On))
					{
						bool activeRegion = false;
						// Pressed toggles: a current True becomes False, and False, null or
						// another type becomes True. For example, non-inverted On, Off, On gives
						// True, no change, False.
						if (firstKeywords == GpiInputAction.Pressed)
							activeRegion = !((RebuildNetwork as BoolValueEventArgs)?.BoolValue == true);
						else
						{
							// Other actions follow the level, so when inverted, On gives False and
							// Off gives True.
							activeRegion = firstGpi.Status == Gpi.State.On;
							if (userDataToken)
								activeRegion = !activeRegion;
						}

						RebuildNetwork = activeRegion ? BoolValueEventArgs.True : BoolValueEventArgs.False;
					}
				}
			}
		}

		/// <summary>
		/// Simulates GPI 1 going On or Off and passes it through the same filter, so in Pressed
		/// mode only the press edge toggles.
		/// </summary>
		public override void RemoveResource (bool childTo)
		{
			GpiCollection gpiCollection = new GpiCollection (new Gpi (1, childTo ? Gpi.State.On : Gpi.State.Off));
			PRIRORA.GpiIO.PluginEventArgs eventArgs = new PRIRORA.GpiIO.PluginEventArgs (gpiCollection);
			ExitComponent (colorLength, eventArgs);
		}

		/// <summary>
		/// Only the action and inversion are stored, with no redeploy, because ExitComponent reads
		/// them on each event.
		/// </summary>
		public override void FormatDialog (BookmarkConverter globalSyncObject, Window syncObjectCache)
		{
			if (globalSyncObject is AssistantFactory assistant)
			{
				firstKeywords     = assistant.CopyView;
				userDataToken = assistant.AllocateView;
			}
		}

		public override void DisconnectEditor (EventModuleSettingsValueEventArgs functionEventArgs)
		{
			if (functionEventArgs is GpiEventSourceSettingsValueEventArgs gpiEventSource)
			{
				firstKeywords     = gpiEventSource.Action;
				userDataToken = gpiEventSource.Inverted;
			}
		}

		public override BookmarkConverter GenerateOutline () //Serialized class for settings serialization
		{
			return new AssistantFactory (nextPropStore, syncObjectCache, firstKeywords, userDataToken);
		}

		public override EventModuleSettingsValueEventArgs ClearMenu ()
		{
			GpiEventSourceSettingsValueEventArgs retValue = new GpiEventSourceSettingsValueEventArgs (nextPropStore, syncObjectCache, firstKeywords, userDataToken);
			return retValue;
		}

		/// <summary>
		/// The parameters are compared as a major and minor pair: (1, 1) and (0, 5) migrate, while
		/// (1, 2) does not.
		/// </summary>
		public override void SaveMenu (int byteCache, int syncObjectCache)
		{
			// Only applies to data from version 1.1 or earlier; OnDelegateUsed becomes Pressed and
			// Pressed becomes Released, other actions stay unchanged.
			if (byteCache < 1 || (byteCache == 1 && syncObjectCache <= 1))
			{
				// The else-if keeps a value just changed to Pressed from being changed again to
				// Released in the same call.
				if (firstKeywords == GpiInputAction.OnDelegateUsed)
					firstKeywords = GpiInputAction.Pressed;
				else if (firstKeywords == GpiInputAction.Pressed)
					firstKeywords = GpiInputAction.Released;
			}
		}

		#region Nested type: ResourceProviderIOSettings

		/// <summary>
		/// Stored payload for ConfigToken: tag 1 is the GPI action and tag 2 is the inversion flag.
		/// </summary>
		[ProtoContract]
		public class AssistantFactory : ImageInfo
		{
			public AssistantFactory ()
			{
			}

			public AssistantFactory (int byteCache, int syncObjectCache, GpiInputAction preprocessFrame, bool jobDisposed) : base (byteCache, syncObjectCache)
			{
				cancelToken   = preprocessFrame;
				activeNames = jobDisposed;
			}

			public GpiInputAction   CopyView
			{
				get
				{
					return cancelToken;
				}
			}

			public bool       AllocateView
			{
				get
				{
					return activeNames;
				}
			}

			[ProtoMember (1)]
			private readonly  GpiInputAction cancelToken;
			[ProtoMember (2)]
			private readonly  bool            activeNames;
		}

		#endregion
	}

	/// <summary>
	/// Sets RebuildNetwork from incoming MIDI messages: True when a message matches the stored one,
	/// False for any other message.
	/// </summary>
	internal class ProjectSite : PluginLayout
	{
		private MidiIO.ResourceEditorServerLayout colorLength;
		private MidiMessage            lastReason;
		private bool                   lockHeader;

		public ProjectSite (int byteCache, int syncObjectCache) : base (byteCache, syncObjectCache)
		{
			// By default matching ignores the MIDI channel.
			lockHeader = true;
		}

		public override FormSetServerLayout ProcessTextFile ()
		{
			return colorLength;
		}

		/// <summary>
		/// Replaces any earlier MIDI stream after deregistering it, then registers the new one
		/// under the host and key.
		/// </summary>
		public override void DeployAspect ()
		{
			if (null != colorLength)
				DisposeWindow ();

			colorLength = new MidiIO.ResourceEditorServerLayout (syncObjectCache);
			colorLength.SendFFTPacket += OpenQueue;
			LocalTriggerIORegistry.Instance.RegisterRange (new TriggerSlotIORange (SubHostID.Host, nextPropStore) {InsertSymbol = new [] {colorLength}});
		}

		public override void DisposeWindow ()
		{
			LocalTriggerIORegistry.Instance.DeregisterRange (new TriggerSlotIORange (SubHostID.Host, nextPropStore) {InsertSymbol = new [] {colorLength}});
			colorLength.SendFFTPacket -= OpenQueue;
		}

		/// <summary>
		/// A null incoming message never matches; channel-free matching applies only when a stored
		/// message exists, and otherwise CompareTo must return 0.
		/// </summary>
		private       bool ConnectBitmap (MidiMessage globalSyncObject)
		{
			return globalSyncObject != null 
				&& (lockHeader && lastReason != null
						?	globalSyncObject.SameMessageAnyChannel (lastReason)
						:	globalSyncObject.CompareTo (lastReason) == 0);
		}

		/// <summary>
		/// Every received message overwrites the value, so a non-matching message after a match
		/// sets False.
		/// </summary>
		private void OpenQueue (object sender, MidiIO.NetworkEditorServerLayout eventArgs)
		{
			RebuildNetwork = ConnectBitmap (eventArgs.Data as MidiMessage) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
		}

		/// <summary>
		/// childTo is not used: the stored message is replayed against itself, and a null stored
		/// message gives False.
		/// </summary>
		public override void RemoveResource (bool childTo)
		{
			MidiIO.NetworkEditorServerLayout eventArgs = new MidiIO.NetworkEditorServerLayout (lastReason);
			OpenQueue (colorLength, eventArgs);
		}

		/// <summary>
		/// Only the message and channel mode are stored, with no redeploy, because ConnectBitmap
		/// reads them on each message.
		/// </summary>
		public override void FormatDialog (BookmarkConverter globalSyncObject, Window syncObjectCache)
		{
			if (globalSyncObject is DiskConverter assistant)
			{
				lastReason = assistant.ShowAssistant;
				lockHeader = assistant.FreeImage;
			}
		}

		public override void DisconnectEditor (EventModuleSettingsValueEventArgs functionEventArgs)
		{
			if (functionEventArgs is MidiEventSourceSettingsValueEventArgs midiEventSource)
			{
				lastReason = midiEventSource.Message;
				lockHeader = midiEventSource.RespondToAllChannels;
			}
		}

		public override BookmarkConverter GenerateOutline () //Serialized class for settings serialization
		{
			return new DiskConverter (nextPropStore, syncObjectCache, lastReason, lockHeader);
		}

		public override EventModuleSettingsValueEventArgs ClearMenu ()
		{
			MidiEventSourceSettingsValueEventArgs retValue = new MidiEventSourceSettingsValueEventArgs (nextPropStore, syncObjectCache, lastReason, lockHeader);
			return retValue;
		}

		#region Nested type: ResourceProviderIOSettings

		/// <summary>
		/// Stored payload for ProjectSite: tag 1 is the MIDI message and tag 2 is the all-channels
		/// flag.
		/// </summary>
		[ProtoContract]
		public class DiskConverter : ImageInfo
		{
			public DiskConverter ()
			{
			}

			public DiskConverter (int byteCache, int syncObjectCache, MidiMessage preprocessFrame, bool jobDisposed) : base (byteCache, syncObjectCache)
			{
				wrapperPosition = preprocessFrame;
				childLine = jobDisposed;
			}

			public MidiMessage ShowAssistant
			{
				get
				{
					return wrapperPosition;
				}
			}

			public bool        FreeImage
			{
				get
				{
					return childLine;
				}
			}

			[ProtoMember (1)]
			private readonly  MidiMessage wrapperPosition;
			[ProtoMember (2)]
			private readonly  bool        childLine;
		}

		#endregion
	}
}
