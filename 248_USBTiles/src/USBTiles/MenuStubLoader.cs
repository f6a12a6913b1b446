/*
 * Runs a button that owns a row of child LED buttons named urlList.LED1 to urlList.LEDn and steps
 * a lit marker across them on each press. The TileTestMode setter, InsertConfig and
 * SearchComponent forward to every child so the whole group shares one mode and colour.
 * containerPosition tracks the current step and cycles through variableCount + 2 positions.
 */
namespace USBTiles
{
    using System.Collections.Generic;
    using PRIRORA.Assigner;
    using PRIRORA.NetworkTypes;

    public class MenuStubLoader : QueueStackStubLoader
    {
        /// <summary>
        /// Number of child LEDs; it stays 0 when the constructor gets a count below 1, leaving a
        /// menu with no children.
        /// </summary>
        private readonly int variableCount;
        private readonly List<QueueStackStubLoader> parentCategory = new List<QueueStackStubLoader>();
        private int containerPosition;

        public override TileTestModeType TileTestMode
        {
            get
            {
                return base.TileTestMode;
            }
            set
            {
                base.TileTestMode = value;
                foreach (QueueStackStubLoader hButton in this.parentCategory)
                {
                    hButton.TileTestMode = value;
                }
            }
        }

        public MenuStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, int userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl)
        {
            // With no children, the press cycle is only this button lit and then everything dark.
            if (userDataID < 1)
            {
                return;
            }

            this.variableCount = userDataID;

            for (int i = 1; i <= userDataID; i++)
            {
                this.parentCategory.Add(new QueueStackStubLoader(urlList + ".LED" + i, cancelInitialized, parentVersion, childUrl));
            }
        }

        internal override void InsertConfig()
        {
            // Restarts the step sequence before each button re-applies the starting symbol for its
            // mode.
            this.containerPosition = 0;
            base.InsertConfig();
            foreach (QueueStackStubLoader hButton in this.parentCategory)
            {
                hButton.InsertConfig();
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
            if (switchValue == null)
            {
                return;
            }

            // Only presses advance the sequence; releases and non-switch events are ignored.
            if (switchValue.SwitchValue == SwitchEventType.SwitchOn)
            {
                switch (this.TileTestMode)
                {
                    case TileTestModeType.Standard:
                        // Standard example with 3 children: positions 0, 1 and 2 light LED1, LED2
                        // and LED3 on their own, position 3 lights only this button, and position
                        // 4 turns everything off.
                        if (this.containerPosition < this.variableCount)
                        {
                            RemoveSymbol(false);
                            for (int i = 0; i < this.parentCategory.Count; i++)
                            {
                                this.parentCategory[i].RemoveSymbol(this.containerPosition == i);
                            }
                        }
                        else
                        {
                            RemoveSymbol(this.containerPosition == this.variableCount);
                            foreach (QueueStackStubLoader hButton in this.parentCategory)
                            {
                                hButton.RemoveSymbol(false);
                            }
                        }
                        break;
                    case TileTestModeType.Ramp:
                        // Ramp starts with every button lit by InsertConfig; each press turns off
                        // the next child in order, then this button, and the last step changes
                        // nothing.
                        if (this.containerPosition < this.variableCount)
                        {
                            this.parentCategory[this.containerPosition].RemoveSymbol(false);
                        }
                        else if (this.containerPosition == this.variableCount)
                        {
                            RemoveSymbol(false);
                        }

                        break;
                }

                this.containerPosition++;
                // The position runs from 0 to variableCount + 1 and then wraps to 0.
                if (this.containerPosition > this.variableCount + 1)
                {
                    this.containerPosition = 0;
                }
            }
        }

        public override void SearchComponent(LedColourType parentVersion)
        {
            base.SearchComponent(parentVersion);
            foreach (QueueStackStubLoader hButton in this.parentCategory)
            {
                hButton.SearchComponent(parentVersion);
            }
        }
    }
}
