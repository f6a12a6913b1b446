/*
 * Drives an event source's boolean status from the display state of function controls in the
 * assigner. Update drops the old controls through Destroy, then creates one EventAssignerControl
 * for the configured function id. When ignoreRegular is set it creates one per regular instead.
 * Each control is assigned by id and watched through DisplayChanged. OnDisplayChanged keeps a list
 * of the controls whose LED is not off, and the status is true while that list has any entry. Both
 * lists are only touched under syncLock, because display changes can arrive while Update or
 * Destroy runs.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

/*
 * Event Source extension for Function
 */

namespace EventManagement
{
	class DriveDictionaryDriveConverter : EventSourceHost
	{
		private const string CTypeName = "FunctionEventSourceHost";

		protected NetworkFunctionId functionId;
		protected string displayName;
		/// <summary>
		/// When true, the function is assigned once for every regular of its regularity instead of
		/// only its own regular.
		/// </summary>
		protected bool ignoreRegular;

		protected List<EventAssignerControl> assignerControls = new List<EventAssignerControl>();
		protected List<ControlId> litControlIds = new List<ControlId>();
		private readonly object syncLock = new object();

		public DriveDictionaryDriveConverter(int eventId, int moduleId, SeverityTraceSource syncObject)
			: base(eventId, moduleId, syncObject)
		{ }

		protected override string DebugTracableTypeName => CTypeName;

		protected override void Update()
		{
			Destroy();

			base.Update();

			lock (syncLock)
			{
				// A null id, an unset regularity or an unknown location leaves the source with no
				// controls, so its status only changes through InvokeTest.
				if ((functionId != null) &&
					(functionId.Regularity != AssignerRegularity.NotSet) &&
					(functionId.Location != AssignerFunctionLocation.Unknown))
				{
					int regular = functionId.Regular;

					// For example, if AllRegulars yields 1, 2 and 3, three controls are built,
					// each assigned to a copy of the id that differs only in its regular.
					foreach (var rgl in
						ignoreRegular
							? (IEnumerable<int>)AssignerRegularityHelper.AllRegulars(functionId.Regularity)
							: new[] { regular })
					{
						NetworkFunctionId fid = ignoreRegular
							? new NetworkFunctionId(functionId.Name, functionId.Regularity, rgl, functionId.Index,
								functionId.Location)
							: functionId;
						// Each control is named from the type name plus its regular, such as
						// "FunctionEventSourceHost2", and scoped to this event's routing ids.
						var aa = new EventAssignerControl(new ControlId(CTypeName + rgl.ToString(),
							AssignerRegularity.PerEvent, m_eventRoutingId, m_parentRoutingId));
						// The handler is attached before AssignById, so a display change raised
						// while assigning still reaches it.
						aa.DisplayChanged += OnDisplayChanged;
						Assigner.TheAssigner.AssignById(aa, fid);
						assignerControls.Add(aa);
					}
				}
			}
		}

		public override void Destroy()
		{
			lock (syncLock)
			{
				foreach (var c in assignerControls)
				{
					c.DisplayChanged -= OnDisplayChanged;
					c.PrepareForDestroy();
				}
				// The lit list is cleared with the controls so stale ids cannot keep the status
				// true after a rebuild; the status itself is not reset here.
				litControlIds.Clear();
				assignerControls.Clear();
			}

			base.Destroy();
		}

		// Tracks which assigned controls are lit and sets the event status accordingly
		private void OnDisplayChanged(object sender, ValueEventArgs e)
		{
			var led = e as LedValueEventArgs;
			var cid = sender as AssignableControl;

			// Only LED arguments count; any other ValueEventArgs, or a null one, is treated as
			// off.
			var value   = ((led != null) && (led.LedStatus != LedStatus.Off));

			if (cid != null)
			{
				lock (syncLock)
				{
					// Removing before the conditional add keeps each id in the list at most once.
					// For example, with two lit controls, one turning off leaves a count of 1 and
					// the status stays true; when the second goes off the count is 0 and the
					// status becomes false.
					litControlIds.Remove(cid.Id);

					if (value)
					{
						litControlIds.Add(cid.Id);
					}
					
					SetCurrentStatus( litControlIds.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False);
				}
			}
			else if (sender is DriveDictionaryDriveConverter)
			{
				// The test path from InvokeTest sets the status directly and leaves the lit list
				// alone; senders of any other type are ignored.
				SetCurrentStatus(value ? BoolValueEventArgs.True : BoolValueEventArgs.False);
			}
		}

		public override void InvokeTest(bool on)
		{
			OnDisplayChanged(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}

		public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner, bool isFromFileImport)
		{
			base.ConfigureFromMemento(memento, owner, isFromFileImport);

			if (memento is TemplateEditorDriveConverter carc)
			{
				functionId				= carc.ChangeMenu;
				displayName			= carc.FreeNetwork;
				ignoreRegular	= carc.ConnectToolbox;

				// A new function id or regular mode only takes effect after the controls are
				// rebuilt here.
				UpdateIfAllowed();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			if (args is FunctionEventSourceSettingsValueEventArgs ecArgs)
			{
				functionId				= ecArgs.FunctionId;
				displayName			= ecArgs.DisplayName;
				ignoreRegular = ecArgs.IgnoreRegular;

				UpdateIfAllowed();
			}
		}

		public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new TemplateEditorDriveConverter(m_eventRoutingId, m_parentRoutingId,
				functionId, displayName, ignoreRegular,
				SourceStatusIsIgnored, SourceIsEventTally);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool,
				functionId, displayName, ignoreRegular,
				SourceStatusIsIgnored, SourceIsEventTally);
		}

		[ProtoContract]
		public class TemplateEditorDriveConverter : EventSourceHostMemento
		{
			[ProtoMember(1)]
			private readonly string name;
			[ProtoMember(2)]
			private readonly AssignerRegularity regularity;
			[ProtoMember(3)]
			private readonly int regular;
			[ProtoMember(4)]
			private readonly int index;
			[ProtoMember(5)]
			private readonly AssignerFunctionLocation location;
			[ProtoMember(6)]
			private readonly string displayName;
			[ProtoMember(7)]
			private readonly bool ignoreRegular;

			public TemplateEditorDriveConverter()
			{ }
			public TemplateEditorDriveConverter(int eventId, int moduleId,
					NetworkFunctionId functionId,
					string displayName,
					bool ignoreRegular,
					bool sourceStatusIsIgnored, bool sourceIsEventTally)
				: base(eventId, moduleId, sourceStatusIsIgnored, sourceIsEventTally, false)
			{
				// The id is flattened into five plain fields for protobuf; a null id is stored as
				// a null name with default values.
				name						= functionId?.Name;
				regularity				= functionId?.Regularity ?? AssignerRegularity.NotSet;
				regular				= functionId?.Regular ?? 0;
				index					= functionId?.Index ?? 0;
				location				= functionId?.Location ?? AssignerFunctionLocation.Unknown;
				this.displayName			= displayName;
				this.ignoreRegular	= ignoreRegular;
			}

			/// <summary>
			/// A null name is read back as a null id, so an unset function survives a save and
			/// reload; an id whose own name is null also comes back as null.
			/// </summary>
			public NetworkFunctionId ChangeMenu => (name == null) ? null : new NetworkFunctionId(name, regularity, regular, index, location);
			public string FreeNetwork => displayName;
			public bool ConnectToolbox => ignoreRegular;
		}
	}
}
