/*
 * Runs a segmented meter tile whose level is spread across one child LED function per segment,
 * with the full-scale value taken from the segment collection. In TestMenu the level follows
 * incoming real values, and in MakeTest it starts full and can only go down. ShowFile redraws the
 * segments after each change. In EconomyFader, ReduceConnection counts calls and, every
 * PublishBookmark calls, flips the meter between full and empty. PublishBookmark is static, so one
 * count is shared by all instances and is edited through the nested numeric function built by
 * UpdateSolution.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class AssistantSetServerLayout : DomainServerLayout
	{
		/// <summary>
		/// Ordered segment definitions; ShowFile walks them in this order to fill the level from
		/// the first segment onward.
		/// </summary>
		private readonly DirectoryStackServerLayout segments;
		/// <summary>
		/// Full-scale level copied from meterSegments.LoadPage; used as the scaled maximum, the
		/// MakeTest start level and the TestMenu pass value.
		/// </summary>
		protected readonly int nameInitializedAndsyncObjectCache;
		/// <summary>
		/// One child function per segment, keyed by the segment's nextPropStore; a repeated key
		/// makes the constructor's Add throw.
		/// </summary>
		private readonly Dictionary<string, PartitionSerializerServerLayout> segmentFunctions = new Dictionary<string, PartitionSerializerServerLayout>();
		protected int generatorLengthAndsyncObjectCache;
		/// <summary>
		/// Number of ReduceConnection calls since the last flip.
		/// </summary>
		protected int filterHandleAndsyncObjectCache;
		/// <summary>
		/// In EconomyFader, true sends zero to every segment and false sends each segment its full
		/// SearchPartition.
		/// </summary>
		protected bool fontMapAndsyncObjectCache;
		/// <summary>
		/// When false, TestMenu and MakeTest redraws blank every segment instead of showing the
		/// level.
		/// </summary>
		protected bool managerMapAndsyncObjectCache;

        /// <summary>
        /// Shared by every instance; the setter stores the absolute value, so -5 becomes 5, and 0
        /// makes every ReduceConnection call flip the meter.
        /// </summary>
        private static int soakMoveCount = 60;
        public static int PublishBookmark {
            get { return AssistantSetServerLayout.soakMoveCount; }
            set { AssistantSetServerLayout.soakMoveCount = Math.Abs(value); }
        }

		public AssistantSetServerLayout(string name, AssignerRegularity regularity, int slot, int index, DirectoryStackServerLayout meterSegments) : base(name, regularity, slot, index, DisplayAs.MAG_METER)
		{
			this.segments = meterSegments;
			foreach (ConditionServerLayout current in meterSegments)
			{
				PartitionSerializerServerLayout value = new PartitionSerializerServerLayout(name + "." + current.nextPropStore, regularity, slot, index);
				this.segmentFunctions.Add(current.nextPropStore, value);
			}
			this.nameInitializedAndsyncObjectCache = meterSegments.LoadPage;
		}
		protected override void Input(ValueEventArgs e)
		{
			// Modes other than TestMenu and MakeTest ignore all input.
			if (this.DeletePackage != TileTestModeType.TestMenu && this.DeletePackage != TileTestModeType.MakeTest)
			{
				return;
			}
			if (!(e is RealValueEventArgs real))
			{
				SwitchValueEventArgs @switch = e as SwitchValueEventArgs;
				if (@switch == null)
				{
					return;
				}
				// In TestMenu the switch decides whether segments show the level; in MakeTest a
				// switch event only redraws.
				if (this.DeletePackage == TileTestModeType.TestMenu)
				{
					this.managerMapAndsyncObjectCache = (@switch.SwitchValue == SwitchEventType.On);
				}
				this.ShowFile();
			}
			else
			{
				int realValueAsInt = real.RealValueAsInt;
				switch (this.DeletePackage)
				{
				case TileTestModeType.TestMenu:
					// Output is valid only when the level equals full scale; for example, with a
					// full scale of 10 only an input of 10 gives Valid.
					if (this.generatorLengthAndsyncObjectCache != realValueAsInt)
					{
						this.generatorLengthAndsyncObjectCache = realValueAsInt;
						this.ShowFile();
						base.SetOutputValidity((this.generatorLengthAndsyncObjectCache == this.nameInitializedAndsyncObjectCache) ? OutputValidity.Valid : OutputValidity.Invalid, true);
					}
					break;
				case TileTestModeType.MakeTest:
					// The level can only fall: from 10, an input of 7 lowers it to 7 and a later 8
					// is ignored; reaching 0 marks both input and output invalid.
					if (realValueAsInt < this.generatorLengthAndsyncObjectCache)
					{
						this.generatorLengthAndsyncObjectCache = realValueAsInt;
						this.ShowFile();
						if (this.generatorLengthAndsyncObjectCache == 0)
						{
							base.SetInputValidity(InputValidity.Invalid, true);
							base.SetOutputValidity(OutputValidity.Invalid, true);
						}
					}
					break;
				}
				// The raw value reaches the main display in both modes even when the level did not
				// change.
				base.SendToDisplays(real);
			}
		}
		protected void ShowFile()
		{
			switch (this.DeletePackage)
			{
			case TileTestModeType.TestMenu:
			case TileTestModeType.MakeTest:
				if (this.managerMapAndsyncObjectCache)
				{
					// Each segment gets its own size, what is left, or zero; with segment sizes 4,
					// 4, 4 and level 6 they receive 4, 2 and 0.
					int remaining = this.generatorLengthAndsyncObjectCache;
					foreach (ConditionServerLayout current in this.segments)
					{
						IntValueEventArgs value;
						if (remaining >= current.SearchPartition)
						{
							value = new IntValueEventArgs(current.SearchPartition);
						}
						else if (remaining <= 0)
						{
							value = new IntValueEventArgs(0);
						}
						else
						{
							value = new IntValueEventArgs(remaining);
						}
						this.segmentFunctions[current.nextPropStore].SendToDisplays(value);
						// remaining can go below zero after the level runs out, which is why the
						// zero case tests for <= 0.
						remaining -= current.SearchPartition;
					}
				}
				else
				{
					foreach (ConditionServerLayout current in this.segments)
					{
						IntValueEventArgs value = new IntValueEventArgs(0);
						this.segmentFunctions[current.nextPropStore].SendToDisplays(value);
					}
				}
				break;
			// This branch ignores the level and depends only on the flip flag.
			case TileTestModeType.EconomyFader:
				if (this.fontMapAndsyncObjectCache)
				{
					foreach (ConditionServerLayout current in this.segments)
					{
						IntValueEventArgs value = new IntValueEventArgs(0);
						this.segmentFunctions[current.nextPropStore].SendToDisplays(value);
					}
				}
				else
				{
					foreach (ConditionServerLayout current in this.segments)
					{
						IntValueEventArgs value = new IntValueEventArgs(current.SearchPartition);
						this.segmentFunctions[current.nextPropStore].SendToDisplays(value);
					}
				}
				break;
			}
		}
		protected override void CollatePrepareData()
		{
			if (base.PrepareData == null)
			{
				base.PrepareData = new RealPrepareEventArgs();
			}
			RealPrepareEventArgs realPrepareEventArgs = base.PrepareData as RealPrepareEventArgs;
			// Travel and scaled ranges are both 0 to full scale, so incoming values map one to one
			// onto the level.
			realPrepareEventArgs.TravelMin = (realPrepareEventArgs.ScaledMin = 0.0);
			realPrepareEventArgs.TravelMax = (realPrepareEventArgs.ScaledMax = (double)this.nameInitializedAndsyncObjectCache);
			base.CollatePrepareData();
		}
		internal override void FormatProcess()
		{
			this.SetAllBaseColours(LedColourType.Orange);
			base.SetInputValidity(InputValidity.Valid, true);
			// TestMenu output stays invalid until the level reaches full scale; in other modes it
			// starts valid.
			base.SetOutputValidity((this.DeletePackage == TileTestModeType.TestMenu) ? OutputValidity.Invalid : OutputValidity.Valid, true);
			switch (this.DeletePackage)
			{
			case TileTestModeType.TestMenu:
			case TileTestModeType.EconomyFader:
				// Both modes start empty with a cleared counter; TestMenu also hides the segments
				// until a switch-on arrives.
				this.generatorLengthAndsyncObjectCache = 0;
				this.filterHandleAndsyncObjectCache = 0;
				this.fontMapAndsyncObjectCache = false;
				this.managerMapAndsyncObjectCache = (this.DeletePackage != TileTestModeType.TestMenu);
				this.ShowFile();
				base.PrepareAgain();
				base.SendToDisplays(new RealValueEventArgs(0.0));
				break;
			case TileTestModeType.MakeTest:
				// MakeTest starts at full scale so that input can only draw the level down.
				this.generatorLengthAndsyncObjectCache = this.nameInitializedAndsyncObjectCache;
				this.managerMapAndsyncObjectCache = true;
				this.ShowFile();
				base.PrepareAgain();
				base.SendToDisplays(new RealValueEventArgs((double)this.nameInitializedAndsyncObjectCache));
				break;
			}
		}

		/// <summary>
		/// Builds the numeric function whose input rewrites PublishBookmark; its initial value is
		/// the PublishBookmark value at that moment.
		/// </summary>
		public static void UpdateSolution()
		{
			new AssistantSetServerLayout.FormAttributeServerLayout("SoakModeFaderMoveCount", AssignerRegularity.System, 0, 0);
		}

		public override void ReduceConnection(LedColourType colour)
		{
			// With the default count of 60, every 60th call flips the flag, sends the matching
			// level and redraws; the counter runs in any mode.
			this.filterHandleAndsyncObjectCache++;
			if (this.filterHandleAndsyncObjectCache >= AssistantSetServerLayout.PublishBookmark)
			{
				this.fontMapAndsyncObjectCache = !this.fontMapAndsyncObjectCache;
				this.generatorLengthAndsyncObjectCache = (this.fontMapAndsyncObjectCache ? this.nameInitializedAndsyncObjectCache : 0);
				base.SendToDisplays(new RealValueEventArgs((double)this.generatorLengthAndsyncObjectCache));
				this.ShowFile();
				this.filterHandleAndsyncObjectCache = 0;
			}
			this.SetAllBaseColours(colour);
		}
		/// <summary>
		/// Applies the colour to the main function and to every segment child.
		/// </summary>
		private void SetAllBaseColours(LedColourType colour)
		{
			base.SetBaseColour(colour, true);
			foreach (PartitionSerializerServerLayout current in this.segmentFunctions.Values)
			{
				current.SetBaseColour(colour, true);
			}
		}

		protected class PartitionSerializerServerLayout : AssignerFunction
		{
			public PartitionSerializerServerLayout(string name, AssignerRegularity regularity, int slot, int index) : base(name, regularity, slot, index, DisplayAs.KnobLED, new IntValueEventArgs(0), InputValidity.Valid, OutputValidity.Valid, DisplayUnits.units, LedColourType.Off, true)
			{
			}
			protected override void Input(ValueEventArgs e)
			{
                // Segment children only log the input they receive to the console.
                Console.WriteLine("MeterTestFunc {0} {1}", Id.Name, e);
			}
		}
		protected class FormAttributeServerLayout : IntAssignerFunction
		{
			public FormAttributeServerLayout(string name, AssignerRegularity regularity, int slot, int index) : base(name, regularity, slot, index, DisplayAs.Numeric, new IntValueEventArgs(PublishBookmark), InputValidity.Valid, OutputValidity.Valid)
			{
			}
			public override void IntInput(IntValueEventArgs e)
			{
				// Goes through the PublishBookmark setter, so negative entries are stored as their
				// absolute value.
				AssistantSetServerLayout.PublishBookmark = e.IntValue;
			}
		}
	}
}
