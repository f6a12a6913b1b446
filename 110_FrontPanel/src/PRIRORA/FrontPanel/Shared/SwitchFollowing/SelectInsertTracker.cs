/*
 * Tracks a select-insert button and the effects-rack slot that the current insert content points
 * at. The constructor builds two auto-event controls, hooks their feedback and assigns the switch
 * control by name to the bay's select-insert function. Assign points the content control at an
 * insert rack slot, or at no function when the location has no matching insert. The two events
 * fire only while the button is on and the selected location is in the effects rack.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
	class SelectInsertTracker
	{
		private readonly string m_InsertSuffix;
		readonly AutoEventAssignerControl m_SwitchControl;
		readonly AutoEventAssignerControl m_ContentControl;
		bool m_IsOn;
		AssignerRegularity m_selProjectItemType;
		int m_selGroup;

		/// <summary>
		/// The suffix picks which insert is tracked, and "B" also limits Assign to locations that
		/// have two inserts.
		/// </summary>
		public SelectInsertTracker(string insertSuffix = "")
		{
			// The state starts off with no slot (None, -1) until feedback arrives.
			IsOn = false;
			ClearSelectedLocation();

			m_InsertSuffix = insertSuffix;

			m_SwitchControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
			m_ContentControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);

			// Handlers are attached before the switch control is assigned, so any feedback that
			// comes after assignment reaches them.
			SwitchControl.DisplayChanged += ReceivePressFeedback;
			ContentControl.PrepareChanged += ReceivePrepare;
			ContentControl.DisplayChanged += ReceiveInsertContent;

			// Only the switch control is assigned here; the content control stays unassigned until
			// Assign is called.
			Assigner.TheAssigner.AssignByName(m_SwitchControl, "Bay.SelectInsert" + m_InsertSuffix, AssignerRegularity.CustomPanel, 0, 0, AssignerFunctionLocation.DeviceDriver);
		}

		public AutoEventAssignerControl SwitchControl
		{
			get { return m_SwitchControl; }
		}

		public AutoEventAssignerControl ContentControl
		{
			get { return m_ContentControl; }
		}

		public bool IsOn
		{
			get { return m_IsOn; }
			private set { m_IsOn = value; }
		}

		public AssignerRegularity InsertContentRegularity
		{
			get { return m_selProjectItemType; }
			private set { m_selProjectItemType = value; }
		}

		public int InsertContentRegular
		{
			get { return m_selGroup; }
			private set { m_selGroup = value; }
		}

		public event EventHandler<ValueEventArgs> PressStateChanged;

		public event EventHandler<ValueEventArgs> SpecificInsertChanged;

		public void ReceivePressFeedback(object sender, ValueEventArgs args)
		{
			LedValueEventArgs e = args as LedValueEventArgs;
			// update state
			if (e != null)
			{
				// Any LED status other than On counts as off; values that are not LED values are
				// ignored and leave IsOn unchanged.
				IsOn = (e.LedStatus == LedStatus.On);

				// Tell subscriber if insert, well that is process in EffectsRack
				if (IsOn && InsertContentRegularity == AssignerRegularity.EffectsRack)
				{
					// Only a press to on with an effects-rack slot selected is reported; switching
					// off raises nothing.
					PressStateChanged?.Invoke(this, args);
				}
			}
		}

		public void ReceivePrepare(object sender, PrepareEventArgs args)
		{
			// Any output validity other than Available drops the selected slot, so a slot that is
			// no longer valid is not reported later.
			if (args.OutputValid != OutputValidity.Available)
			{
				ClearSelectedLocation();
			}
		}

		public void ReceiveInsertContent(object sender, ValueEventArgs args)
		{
			EffectsRackSlotIdValueEventArgs rack = args as EffectsRackSlotIdValueEventArgs;
			if (rack != null)
			{
				SetSelectedLocation(rack.Regularity, rack.Regular);
			}
			else
			{
				// Values of any other type clear the selection, which also stops the event below
				// from firing.
				ClearSelectedLocation();
			}

			// Tell subscriber if insert, well that is process in EffectsRack
			if (IsOn && InsertContentRegularity == AssignerRegularity.EffectsRack)
			{
				SpecificInsertChanged?.Invoke(this, args);
			}
		}

		public void ClearSelectedLocation()
		{
			InsertContentRegularity = AssignerRegularity.None;
			// -1 together with None marks that no slot is selected.
			InsertContentRegular = -1;
		}

		public void SetSelectedLocation(AssignerRegularity regularity, int regular)
		{
			InsertContentRegular = regular;
			InsertContentRegularity = regularity;
		}

		public void Assign(AssignerRegularity regularity, int regular)
		{
			// For example, with suffix "B" and a location that has only one insert, the content
			// control is pointed at NoFunction.
			if (regularity == AssignerRegularity.None || !PathRegularityConfig.HasOneOrMoreInserts(regularity) ||
				(m_InsertSuffix == "B" && !PathRegularityConfig.HasTwoInserts(regularity)))
			{
				Assigner.TheAssigner.Assign(ContentControl, Assigner.TheAssigner.NoFunction);
			}
			else
			{
				// The function name is "InsertRackSlot" plus the suffix, so the default empty
				// suffix gives "InsertRackSlot".
				Assigner.TheAssigner.AssignByName(ContentControl, "InsertRackSlot" + m_InsertSuffix, regularity, regular, 0, AssignerFunctionLocation.AssignerFunction);
			}
		}
	}
}
