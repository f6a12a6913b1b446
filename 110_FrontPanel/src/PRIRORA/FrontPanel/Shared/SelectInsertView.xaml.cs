/*
 * Tracks whether a select-insert switch is on and which insert content (regularity and regular
 * index) is currently assigned, and raises events when both line up. The constructor builds a
 * switch control and a content control, binds the switch by name and subscribes to both. LED
 * changes on the switch update IsOn and may raise InitializationComplete. Content changes store a
 * rack slot or reset the stored content, then may raise PrepareComplete. AssignInserts decides
 * what the content control is bound to.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared
{
	internal class SelectInsertControl
	{
		public AutoEventAssignerControl SwitchControl { get { return this.switchControl; } }
		public AutoEventAssignerControl ContentControl{get{return this.contentControl;}}
		public bool IsOn
		{
			get
			{
				return this.isOn;
			}
			private set
			{
				this.isOn = value;
			}
		}

		public AssignerRegularity InsertContentRegularity
		{
			get
			{
				return insertContentRegularity;
			}
			private set
			{
				insertContentRegularity = value;
			}
		}
		public int InsertContentRegular
		{
			get
			{
				return insertContentRegular;
			}
			private set
			{
				insertContentRegular = value;
			}
		}
		#region Construction and Destruction
		/// <summary>
		/// The side suffix is appended to both assigner names, so the default empty string gives
		/// the plain names. AllocateControlContent runs first, so the stored content starts at
		/// NoFunction and -1.
		/// </summary>
		public SelectInsertControl(string side = "")
		{
			IsOn = false;
			AllocateControlContent();
			this.side = side;
			switchControl = new AutoEventAssignerControl("Automatic",AssignerRegularity.SelectButton, 0, 0);
			contentControl = new AutoEventAssignerControl("Automatic",AssignerRegularity.SelectButton, 0, 0);
			this.switchControl.DisplayChanged += this.OnValueChanged;
			this.contentControl.PrepareChanged += this.OnPrepareChanged;
			this.contentControl.DisplayChanged += this.OnContentChanged;
			// Only the switch is bound here; the content control stays unassigned until
			// AssignInserts is called.
			Assigner.TheAssigner.AssignByName(this.switchControl, "Bay.SelectInsert" + side, AssignerRegularity.ParameterButton, 0,0, AssignerFunctionLocation.MetaData);
		}
		#endregion


		public event EventHandler<ValueEventArgs> InitializationComplete;
		public event EventHandler<ValueEventArgs> PrepareComplete;
		private readonly AutoEventAssignerControl switchControl;
		private readonly AutoEventAssignerControl contentControl;
		private bool isOn;
		AssignerRegularity insertContentRegularity;
		int insertContentRegular;
		readonly string side;

		public void OnValueChanged(object sender, ValueEventArgs e)
		{
			LedValueEventArgs asLedValue = e as LedValueEventArgs;
			if(asLedValue != null)
			{
				// Every LED event rewrites IsOn, so an off status clears it even if it was
				// previously on.
				this.IsOn = (LedStatus.On == asLedValue.LedStatus);
				if(this.IsOn)
				{
					// With the content reset to NoFunction, this gate stays closed and no event is
					// raised even while the switch is on.
					if (AssignerRegularity.SelectButton == this.InsertContentRegularity)
					{
						if (InitializationComplete != null)
						{
							InitializationComplete(this, e);
						}
					}
				}
			}
		}

		public void OnPrepareChanged(object sender, PrepareEventArgs PrepareEventArgs)
		{
			// Any prepare whose output validity is not RackSlot clears the stored content, so only
			// rack-slot content survives a re-prepare.
			if (PrepareEventArgs.OutputValid != OutputValidity.RackSlot)
			{
				AllocateControlContent();
			}
		}

		public void OnContentChanged(object sender, ValueEventArgs e)
		{
			EffectsRackSlotIdValueEventArgs slotEvent = e as EffectsRackSlotIdValueEventArgs;
			if (slotEvent != null)
			{
				SwitchInsert(slotEvent.Regularity, slotEvent.Regular);
			}
			else
			{
				// A value that is not a rack-slot event resets the content to NoFunction and -1,
				// which also closes the gate below.
				AllocateControlContent();
			}
			// The check runs after the content update. For example, a slot event carrying
			// SelectButton while the switch is on stores SelectButton and raises PrepareComplete
			// in the same call.
			if (this.IsOn)
			{
				if (AssignerRegularity.SelectButton == this.InsertContentRegularity)
				{
					if (PrepareComplete != null)
					{
						PrepareComplete(this, e);
					}
				}
			}

		}

		/// <summary>
		/// NoFunction and -1 serve as the "no insert content" state that the event gates test
		/// against.
		/// </summary>
		public void AllocateControlContent()
		{
			InsertContentRegularity = AssignerRegularity.NoFunction;
			InsertContentRegular = -1;
		}
		public void SwitchInsert(AssignerRegularity regularity, int Regular)
		{
			this.InsertContentRegular = Regular;
			this.InsertContentRegularity = regularity;
		}

		public void AssignInserts(AssignerRegularity regularity, int Regular)
		{
			// Side "B" also needs HasTwoInserts to return true. For a regularity where
			// HasOneOrMoreInserts is true but HasTwoInserts is false, side "A" gets the rack slot
			// and side "B" gets NoFunction.
			if (AssignerRegularity.NoFunction == regularity ||
				(!PathRegularityConfig.HasOneOrMoreInserts(regularity)) ||
				("B" == side && (!PathRegularityConfig.HasTwoInserts(regularity))))
			{
				Assigner.TheAssigner.Assign(this.contentControl, Assigner.TheAssigner.NoFunction);
			}
			else
			{
				Assigner.TheAssigner.AssignByName(this.contentControl, "InsertRackSlot" + side, regularity, Regular, 0, AssignerFunctionLocation.Input);
			}
		}

	}
}
