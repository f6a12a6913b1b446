/*
 * Links a network function to a SwitchFollowingBlock through a private control and a private panel
 * function. The control is assigned by id to the network function, and its LED feedback goes on to
 * the panel function's displays and is kept as the last follow value. Switch input on the panel
 * function goes to the block: a Press is turned into a button state from that last value, while On
 * and Off pass straight through. The value is then forwarded through the control.
 * SendFollowFeedback pushes an On or Off state out through the same control.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
	class SwitchFollowingAdaptor
	{
		public SwitchFollowingAdaptor(FollowingSwitchType followSwitchType, string objectName, AssignerRegularity projectItemType, int group, int regular, AssignerFunctionLocation funcPrefix, SwitchFollowingBlock pathSettings)
		{
			m_FollowSwitchType = followSwitchType;
			m_pathSettings = pathSettings;

			// The control is named objectName plus ".FollowAdaptor.Control", and the panel
			// function is named PanelPrefix plus objectName.
			m_control = new SwitchFollowingAdaptorControl(objectName + ".FollowAdaptor.Control", projectItemType, group, regular, this);
			m_function = new SwitchFollowingAdaptorFunction(PanelPrefix + objectName, projectItemType, group, regular, this);

			// establish link
			NetworkFunctionId id = new NetworkFunctionId(objectName, projectItemType, group, regular, funcPrefix);
			// Only the control is assigned here, by id, to the function at funcPrefix.
			Assigner.TheAssigner.AssignById(m_control, id);
		}

		private void SwitchInput(SwitchValueEventArgs e)
		{
			var switchEventType = e.SwitchValue;
			// Switch event types other than Press, On and Off are ignored.
			switch (switchEventType)
			{
				case SwitchEventType.Press:
					// m_LastFollowValue stays null until the first LED feedback arrives, so before
					// then the block receives null.
					bool currentButton = m_pathSettings.ProcessAdaptorPressInput(m_FollowSwitchType, m_LastFollowValue);
					// Tile info is passed only when the input came as TileSwitchValueEventArgs;
					// otherwise null is passed.
					m_pathSettings.HandleSwitchInput(m_FollowSwitchType, currentButton, (e as TileSwitchValueEventArgs)?.OriginatingTileInfo);
					break;
				case SwitchEventType.On:
				case SwitchEventType.Off:
					m_pathSettings.HandleSwitchInput(m_FollowSwitchType, switchEventType == SwitchEventType.On, (e as TileSwitchValueEventArgs)?.OriginatingTileInfo);
					break;
			}
		}

		private void FollowInput(LedValueEventArgs e)
		{
			m_LastFollowValue = e;
		}

		public void SendFollowFeedback(bool state, TileSwitchValueEventArgs.TileInfo tileInfo)
		{
			// Without tile info the shared On or Off value is sent; with tile info a tile-specific
			// value carrying the tile id is built.
			var args = tileInfo == null
				? (state ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off)
				: new TileSwitchValueEventArgs(state ? SwitchEventType.On : SwitchEventType.Off, tileInfo.TileId);

			m_control.Send(args);
		}

		class SwitchFollowingAdaptorControl : AssignerControl
		{
			readonly SwitchFollowingAdaptor m_adaptor;
			public SwitchFollowingAdaptorControl(string objectName, AssignerRegularity projectItemType, int group, int regular, SwitchFollowingAdaptor adaptor)
				: base(objectName, projectItemType, group, regular)
			{
				m_adaptor = adaptor;
			}

			public override void Display(ValueEventArgs e)
			{
				LedValueEventArgs ledValue = e as LedValueEventArgs;
				if (ledValue == null)
				{
					// Values that are not LED values are logged and dropped, so the displays and
					// the last follow value stay as they were.
					Source.TraceEvent(TraceEventType.Error, 0,
						"SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(),
						typeof(LedValueEventArgs));
					return;
				}

				// The displays are updated before the value is stored as the last follow value.
				m_adaptor.m_function.SendToDisplays(ledValue);
				m_adaptor.FollowInput(ledValue);
			}

			public override void Prepare(PrepareEventArgs e)
			{
				// Prepare data from the network side is passed through to the panel function.
				HelperFunctions.PassOnPrepareData(e, m_adaptor.m_function, true, true, true, true);
			}
		}

		class SwitchFollowingAdaptorFunction : AssignerFunction
		{
			readonly SwitchFollowingAdaptor m_adaptor;
			static readonly string[] s_legends = { "SwitchFollow" };

			public SwitchFollowingAdaptorFunction(string objectName, AssignerRegularity projectItemType, int group, int regular, SwitchFollowingAdaptor adaptor)
				: base(objectName, projectItemType, group, regular, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
			{
				m_adaptor = adaptor;
				AddLegends(s_legends);
			}

			protected override void Input(ValueEventArgs e)
			{
				SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
				if (switchValue == null)
				{
					Source.TraceEvent(TraceEventType.Error, 0,
						"SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
					return;
				}
				// The block handles the input before the raw switch value is sent on through the
				// control.
				m_adaptor.SwitchInput(switchValue);
				m_adaptor.m_control.Send(switchValue);
			}
		}

		public const string PanelPrefix = "Follow.";
		readonly FollowingSwitchType m_FollowSwitchType;
		readonly SwitchFollowingBlock m_pathSettings;
		readonly SwitchFollowingAdaptorControl m_control;
		readonly SwitchFollowingAdaptorFunction m_function;
		/// <summary>
		/// Updated only by FollowInput and read when a Press is handled.
		/// </summary>
		LedValueEventArgs m_LastFollowValue;
		static readonly SeverityTraceSource Source = new SeverityTraceSource("SwitchFollowingAdaptor");
	}
}
