//========================================
#region Using Directives

using System;
using System.Collections.Generic;


using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

#endregion

namespace USBTiles
    {
    /// <summary>
    /// Groups this token with one child token per configured LED and steps a single visible builder
    /// through them on each held switch, with every mode change, reset and colour change passed on
    /// to the children.
    /// </summary>
    internal class BuilderSetAspectToken: ClientSettingsAspectToken
        {
        /// <summary>
        /// For xValue 3 the children get IDs xQueryID + ".LED1" to ".LED3"; a value below 1 returns
        /// early, leaving currentGenerator at 0 and no children, so the cycle only covers this
        /// token itself.
        /// </summary>
        public BuilderSetAspectToken(String xQueryID, AssignerRegularity xBeNodeBehaviour, int xBeSessionCache, int xBeUriHandle, int xValue):
                                base(xQueryID, xBeNodeBehaviour, xBeSessionCache, xBeUriHandle)
            {
            if(xValue < 1)
                return;
            currentGenerator = xValue;
            for(int i = 1; i <= xValue; i++)
                lastUserData.Add(new ClientSettingsAspectToken(xQueryID + ".LED" + i, xBeNodeBehaviour, xBeSessionCache, xBeUriHandle));
            }
        //
        //========================================
        private readonly int currentGenerator;
        /// <summary>
        /// Position in the flashing cycle, from 0 to currentGenerator + 1; positions below
        /// currentGenerator pick a child, currentGenerator picks this token and the last position
        /// picks none.
        /// </summary>
        int valuesDisposed;
        readonly List<ClientSettingsAspectToken> lastUserData = new List<ClientSettingsAspectToken>();
        //
        //========================================
        public override TileTestModeType FormatActivity
            {
            get { return base.FormatActivity; }
            set
                {
                // Children take the same mode so that their own ReduceGroup and ShowBuilder calls
                // follow the mode this token is in.
                base.FormatActivity = value;
                foreach (ClientSettingsAspectToken subWindDefaultSystem in lastUserData)
                    {
                    subWindDefaultSystem.FormatActivity = value;
                    }
                }
            }
        //
        //========================================
        internal override void ReduceGroup()
            {
            // Restarting the cycle here means the next held switch after a reset shows the first
            // child again.
            valuesDisposed = 0;

            base.ReduceGroup();
            foreach (ClientSettingsAspectToken subWindDefaultSystem in lastUserData)
                {
                subWindDefaultSystem.ReduceGroup();
                }
            return;
            }
        //
        //========================================
        protected override void Input(ValueEventArgs e)
            {
            SwitchValueEventArgs xSwitchValueEventArgs = e as SwitchValueEventArgs;
            if(xSwitchValueEventArgs == null)
                return;

            if(xSwitchValueEventArgs.SwitchValue == SwitchEventType.SwitchHeld)
                {
                switch (FormatActivity)
                    {
                    case TileTestModeType.TabSettings   : //Clicked in the PC Application.
                        {
                        // Worked through with currentGenerator 2: positions 0 and 1 show child 0
                        // or 1 only, position 2 shows this token only, and position 3 hides
                        // everything.
                        if(valuesDisposed < currentGenerator)
                            {
                            ShowBuilder(false);
                            for(int i = 0; i < lastUserData.Count; i++)
                                {
                                lastUserData[i].ShowBuilder(valuesDisposed == i);
                                }
                            }
                        else
                            {
                            ShowBuilder(valuesDisposed == currentGenerator);
                            foreach (ClientSettingsAspectToken subWindDefaultSystem in lastUserData)
                                {
                                subWindDefaultSystem.ShowBuilder(false);
                                }
                            }
                        break;
                        }
                    // Only the item at the current position is hidden; at the last position
                    // nothing is hidden, because every item was already cleared on the way there.
                    case TileTestModeType.PreSetting: //Clicked in the display.
                        {
                        if(valuesDisposed < currentGenerator)
                            lastUserData[valuesDisposed].ShowBuilder(false);
                        else if(valuesDisposed == currentGenerator)
                            ShowBuilder(false);
                        break;
                        }
                    }

                //Tracks which LED is flashing.
                valuesDisposed++;
                // With currentGenerator 2 the count runs 0, 1, 2, 3 and then wraps from 4 back to
                // 0, giving a four-step cycle.
                if(valuesDisposed > currentGenerator + 1)
                    valuesDisposed = 0;
                }
            return;
            }

        public override void ToggleDatabase(LedColourType newValue)
            {
            base.ToggleDatabase(newValue);
            foreach (ClientSettingsAspectToken subWindDefaultSystem in lastUserData)
                {
                subWindDefaultSystem.ToggleDatabase(newValue);
                }
            }
        }
    }
