/*
 * Runs a main LED plus a chain of child LED tiles that switch presses step through. Setting the
 * mode, formatting and colour reduction are passed on to every child. The step counter cycles from
 * 0 to count + 1 and then wraps.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	public class ProcessScopeServerLayout : ActivityDesignerServerLayout
	{
		private readonly System.Collections.Generic.List<ActivityDesignerServerLayout> leds = new System.Collections.Generic.List<ActivityDesignerServerLayout>();
		private readonly int ledCount;
		private int step;

		/// <inheritdoc />
		public override TileTestModeType DeletePackage
		{
			get
			{
				return base.DeletePackage;
			}
			set
			{
				base.DeletePackage = value;
				foreach (ActivityDesignerServerLayout current in this.leds)
				{
					current.DeletePackage = value;
				}
			}
		}
		public ProcessScopeServerLayout(string name, AssignerRegularity regularity, int slot, int index, int count) : base(name, regularity, slot, index)
		{
			// With a count below 1, ledCount stays 0 and no children are made, so only the main
			// LED takes part in stepping.
			if (count < 1)
			{
				return;
			}
			this.ledCount = count;
			for (int i = 1; i <= count; i++)
			{
				this.leds.Add(new ActivityDesignerServerLayout(string.Concat(new string[]
				{
					name,
					".LED",
					i.ToString()
				}), regularity, slot, index));
			}
		}
		internal override void FormatProcess()
		{
			this.step = 0;
			base.FormatProcess();
			foreach (ActivityDesignerServerLayout current in this.leds)
			{
				current.FormatProcess();
			}
		}
		protected override void Input(ValueEventArgs e)
		{
			if (!(e is SwitchValueEventArgs @switch))
			{
				return;
			}
			if (@switch.SwitchValue == SwitchEventType.On)
			{
				switch (this.DeletePackage)
				{
				case TileTestModeType.TestMenu:
                    // With 2 children: step 0 lights LED1, step 1 lights LED2, step 2 lights the
                    // main LED, step 3 turns everything off, and the counter then wraps to 0.
                    if (this.step < this.ledCount)
                    {
						this.ShowConnection(false);
						for (int i = 0; i < this.leds.Count; i++)
						{
							this.leds[i].ShowConnection(this.step == i);
						}
					}
					else
					{
						this.ShowConnection(this.step == this.ledCount);
						foreach (ActivityDesignerServerLayout current in this.leds)
						{
							current.ShowConnection(false);
						}
					}
					break;
				case TileTestModeType.MakeTest:
					// Each press turns off the next LED in order; at step count + 1 nothing is
					// turned off.
					if (this.step < this.ledCount)
					{
						this.leds[this.step].ShowConnection(false);
					}
					else if (this.step == this.ledCount)
					{
						this.ShowConnection(false);
					}
					break;
				}
				// The cycle repeats every count + 2 presses.
				this.step++;
				if (this.step > this.ledCount + 1)
				{
					this.step = 0;
				}
			}
		}
		public override void ReduceConnection(LedColourType colour)
		{
			// The colour change is applied to the main LED and then to each child.
			base.ReduceConnection(colour);
			foreach (ActivityDesignerServerLayout current in this.leds)
			{
				current.ReduceConnection(colour);
			}
		}
	}
}
