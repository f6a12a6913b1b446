/*
 * Links a following switch between the assigner and a SwitchFollowingBlock. The adaptor owns a
 * function half, registered as "Follow." plus the processor id, and a control half assigned
 * remotely to that processor's function id. Switch input reaching the function half is first
 * interpreted for the block and then forwarded out through the control. LED state coming back to
 * the control is echoed to the function half's displays and cached, and a later plain press gives
 * that cached state to the block. DoPress sends an on or off toggle press out through the control.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace FrontPanel.Shared
{
	class SwitchFollowingAdaptor
	{
		/// <summary>
		/// Function half. It accepts only switch values; any other value type is logged as an error
		/// and dropped.
		/// </summary>
		class SwitchFollowingAdaptorFunction : AssignerFunction
		{
			private readonly SwitchFollowingAdaptor m_switchFollowingAdaptor;

			public SwitchFollowingAdaptorFunction(string handlerName, AssignerRegularity priority, int order, int ordinal, SwitchFollowingAdaptor switchFollowingAdaptor)
				: base(handlerName, priority, order, ordinal, DisplayAs.Static, null, InputValidity.Full, OutputValidity.Full, DisplayUnits.Millimetres, LedColourType.Simple, true)
			{
				m_switchFollowingAdaptor = switchFollowingAdaptor;
				AddLegends(legend);
			}

			private static readonly string[] legend = new string[] { "SwitchFollow" };

			protected override void Input(ValueEventArgs e)
			{
				var switchValue = e as SwitchValueEventArgs;

				if (switchValue == null)
				{
					Logger.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
					return;
				}

				// The order matters: the block handles the press before the same value object is
				// forwarded through the control.
				m_switchFollowingAdaptor.CheckSetToggle(switchValue);
				m_switchFollowingAdaptor.m_controlDisplay.Send(switchValue);

				return;
			}
		}

		/// <summary>
		/// Control half. It accepts only LED values from the function it is assigned to; other
		/// types are logged and ignored.
		/// </summary>
		class SwitchFollowingAdaptorControl : AssignerControl
		{
			private readonly SwitchFollowingAdaptor m_switchFollowingAdaptor;

			public SwitchFollowingAdaptorControl(string id, AssignerRegularity priority, int order, int ordinal, SwitchFollowingAdaptor switchFollowingAdaptor)
				: base(id, priority, order, ordinal)
			{
				m_switchFollowingAdaptor = switchFollowingAdaptor;
			}

			override public void Display(ValueEventArgs e)
			{
				var ledValueEventArgs = e as LedValueEventArgs;

				if (ledValueEventArgs == null)
				{
					Logger.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
					return;
				}

				// LED state is mirrored onto the function half's displays first and then cached
				// for the next plain Press.
				m_switchFollowingAdaptor.m_functionDisplay.SendToDisplays(ledValueEventArgs);
				m_switchFollowingAdaptor.StoreValue(ledValueEventArgs);
			}

			override public void Prepare(PrepareEventArgs e)
			{
				// Prepare data from the remote function is passed on to the function half, so its
				// displays are prepared the same way.
				HelperFunctions.PassOnPrepareData(e, m_switchFollowingAdaptor.m_functionDisplay, true, true, true);
			}
		}

		private readonly SwitchFollowingAdaptorFunction m_functionDisplay;
		private readonly SwitchFollowingAdaptorControl m_controlDisplay;

		private static readonly SeverityTraceSource Logger = new SeverityTraceSource("SwitchFollowingAdaptor");

		private readonly FollowingSwitchType m_switchType;
		private readonly SwitchFollowingBlock m_switchFollowing;

		/// <summary>
		/// Last LED state seen by the control. It is null until the first Display, and that null is
		/// what ProcessAdaptorPressInput receives if a Press comes first.
		/// </summary>
		private LedValueEventArgs m_storedValue;

		/// <summary>
		/// Prefix for the function half's handler name; processor id "P1" gives "Follow.P1".
		/// </summary>
		public const string FOLLOW_ = "Follow.";

		public SwitchFollowingAdaptor(FollowingSwitchType switchType, string processorId, AssignerRegularity priority, int order, int ordinal, AssignerFunctionLocation location, SwitchFollowingBlock switchFollowing)
		{
			m_switchType = switchType;
			m_switchFollowing = switchFollowing;
			// Control id built from the processor id; "P1" gives "P1.FollowAdaptor.Control".
			m_controlDisplay = new SwitchFollowingAdaptorControl(processorId + ".FollowAdaptor.Control", priority, order, ordinal, this);
			m_functionDisplay = new SwitchFollowingAdaptorFunction(FOLLOW_ + processorId, priority, order, ordinal, this);

			var id = new FunctionId(processorId, priority, order, ordinal);

			// The control is bound to the processor's function id, not to this adaptor's own
			// function half, so the control's Send goes to that function.
			Assigner.TheAssigner.AssignById(m_controlDisplay.Id, AssignerControlLocation.Remote, id, location);
		}

		/// <summary>
		/// Works out the on/off state of a press. A plain Press asks the block, passing the cached
		/// LED state, while toggle presses carry their state in the event kind. Any other event
		/// kind leaves switched false, so the block is not told about it.
		/// </summary>
		void CheckSetToggle(SwitchValueEventArgs value)
		{
			// device Blocked if toggle set but pressed via full device.
			// device Blocked if toggle not set and pressed on toggle address.

			SwitchEventType switchValue = value.SwitchValue;

			bool switched;
			bool? switchOn = null;

			switch (switchValue)
			{
				case SwitchEventType.Press:
					switched = true;
					switchOn = m_switchFollowing.ProcessAdaptorPressInput(m_switchType, m_storedValue);
					break;

				case SwitchEventType.TogglePressStateOn:
				case SwitchEventType.TogglePressStateOff:
					switched = true;
					switchOn = switchValue == SwitchEventType.TogglePressStateOn;
					break;

				default:
					switched = false;
					break;
			}

			if (switched)
			{
				// The tile origin is passed only when the value came from a tile; otherwise the
				// block receives null.
				TileSwitchValueEventArgs.TileInfo originatingTile = null;
				var tileValue = value as TileSwitchValueEventArgs;
				if (tileValue != null)
					originatingTile = tileValue.OriginatingTileInfo;

				m_switchFollowing.HandleSwitchInput(m_switchType, switchOn.Value, originatingTile);
			}
		}

		void StoreValue(LedValueEventArgs e)
		{
			m_storedValue = e;
		}

		/// <summary>
		/// Builds a toggle press carrying the requested state and sends it through the control. It
		/// is tile-aware and keeps the tile id when tileInfo is given; otherwise it uses the plain
		/// On/Off values. This path does not call CheckSetToggle itself.
		/// </summary>
		public void DoPress(bool on, TileSwitchValueEventArgs.TileInfo tileInfo)
		{
			ValueEventArgs value;

			if (tileInfo != null)
				value = new TileSwitchValueEventArgs(on ? SwitchEventType.TogglePressStateOn : SwitchEventType.TogglePressStateOff, tileInfo.TileId);
			else
				value = on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;

			m_controlDisplay.Send(value);
		}
	}
}
