//========================================
#region Using Directives

using System;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

#endregion

namespace USBTiles
    {
    /// <summary>
    /// Drives a level, previousId, that runs from 0 to lastCategory, and draws it as runs of lit
    /// bits across three child displays. The level fills Signal first, then Gate, then Comp.
    /// </summary>
    public class ComponentSiteAspectToken: TreeNodeInfoAspectToken
        {
        public ComponentSiteAspectToken(String xQueryID, AssignerRegularity xBeNodeBehaviour, int xBeSessionCache, int xBeUriHandle, 
                                        int dataCache, int uriCache, int systemCache): 
                                        base(xQueryID, xBeNodeBehaviour, xBeSessionCache, xBeUriHandle)
            {
            // Ranges worked through with systemCache 16, uriCache 8 and dataCache 4: Signal covers
            // levels 0 to 15, Gate covers 16 to 23 (windowInstance 24), and Comp covers 24 to 28
            // (lastCategory 28).
            lastGenerator = dataCache;
            messageCache = uriCache;
            firstPropStore = systemCache;
            windowInstance = firstPropStore + messageCache;
            lastCategory = firstPropStore + messageCache + lastGenerator;
        
            // Child IDs are built from this token's ID, so each tile gets its own three displays.
            queryHeader = new StreamSetAspectToken(xQueryID + ".Comp", xBeNodeBehaviour, xBeSessionCache, xBeUriHandle);
            childReason = new StreamSetAspectToken(xQueryID + ".Gate", xBeNodeBehaviour, xBeSessionCache, xBeUriHandle);
            lastVariable = new StreamSetAspectToken(xQueryID + ".Signal", xBeNodeBehaviour, xBeSessionCache, xBeUriHandle);

            return;
            }
        //
        //----------------------------------------
        private readonly StreamSetAspectToken queryHeader;
        private readonly StreamSetAspectToken childReason;
        private readonly StreamSetAspectToken lastVariable;
        //
        //
        //========================================
        private int previousId;
        //
        //
        //========================================
        protected override void Input(ValueEventArgs e)
            {
            // Input in any other mode is dropped without redrawing or forwarding.
            if((FormatActivity != TileTestModeType.TabSettings) && (FormatActivity != TileTestModeType.PreSetting))
                return;
        
            RealValueEventArgs xRealValueEventArgs = e as RealValueEventArgs;
            if(xRealValueEventArgs == null)
                {
                SwitchValueEventArgs xSwitchValueEventArgs = e as SwitchValueEventArgs;
                if(xSwitchValueEventArgs != null)
                    {
                    // A held switch turns the bar display on only in TabSettings; in PreSetting
                    // commsActive stays as ReduceGroup set it, but the bar is still redrawn.
                    if(FormatActivity == TileTestModeType.TabSettings)
                        {
                        commsActive = xSwitchValueEventArgs.SwitchValue == SwitchEventType.SwitchHeld;
                        }
                    SplitDrive();
                    return;
                    }
                return;
                }
        
            int newValue = xRealValueEventArgs.RealValueAsInt;
            switch (FormatActivity)
                {
                case TileTestModeType.TabSettings:
                    {
                    // In TabSettings the level follows every new value, both up and down.
                    if(previousId != newValue)
                        {
                        previousId = newValue;
                        SplitDrive();
                        }
                    break;
                    }
                case TileTestModeType.PreSetting:
                    {
                    // In PreSetting only lower values are taken, so the level can only count down
                    // from the lastCategory that ReduceGroup set. Reaching 0 marks both validities
                    // on SideA.
                    if(newValue < previousId)
                        {
                        previousId = newValue;
                        SplitDrive();
        
                        if(previousId == 0)
                            {
                            SetInputValidity(InputValidity.SideA, true);
                            SetOutputValidity(OutputValidity.SideA, true);
                            }
                        }
                    break;
                    }
                }
        
            // The value is forwarded even when the level did not change.
            SendToDisplays(xRealValueEventArgs);
            return;
            }
        //
        //========================================
        static readonly IntValueEventArgs categoryMap = new IntValueEventArgs(0);
        /// <summary>
        /// categoryMap with value 0 clears a display; idToken with value 65535 has its sixteen low
        /// bits set and is used as a full display.
        /// </summary>
        static readonly IntValueEventArgs idToken = new IntValueEventArgs(65535);
        //
        private void SplitDrive()
            {
            switch (FormatActivity)
                {
                case TileTestModeType.TabSettings:
                case TileTestModeType.PreSetting:
                    {
                    if(commsActive)
                        {
                        // The early return skips the shared Signal update below. For example, with
                        // previousId 5, (1 << 5) - 1 = 31 lights five bits.
                        if(previousId < firstPropStore)
                            {
                            queryHeader.SendToDisplays(categoryMap);
                            childReason.SendToDisplays(categoryMap);
                            lastVariable.SendToDisplays(new IntValueEventArgs((1 << previousId) - 1));
                            return;
                            }
                        else if(previousId < windowInstance)
                            {
                            queryHeader.SendToDisplays(categoryMap);
                            childReason.SendToDisplays(new IntValueEventArgs((1 << previousId - firstPropStore) - 1));
                            }
                        else
                            {
                            // With windowInstance 24 and level 28 this gives (1 << 4) - 1 = 15 on
                            // Comp while Gate shows full.
                            queryHeader.SendToDisplays(new IntValueEventArgs((1<< previousId - windowInstance) - 1));
                            childReason.SendToDisplays(idToken);
                            }

                        // Signal is full whenever the level is past its range.
                        lastVariable.SendToDisplays(idToken);
                        }
                    else
                        {
                        // While commsActive is off, all three displays are cleared, whatever the
                        // level.
                        queryHeader.SendToDisplays(categoryMap);
                        childReason.SendToDisplays(categoryMap);
                        lastVariable.SendToDisplays(categoryMap);
                        }
                        break;
                    }
                case TileTestModeType.UserSettings:
                    {
                    // UserSettings ignores the level; all three displays show full or empty
                    // depending on isReverse, which ToggleDatabase flips.
                    if(isReverse)
                        {
                        queryHeader.SendToDisplays(idToken);
                        childReason.SendToDisplays(idToken);
                        lastVariable.SendToDisplays(idToken);
                        }
                    else
                        {
                        queryHeader.SendToDisplays(categoryMap);
                        childReason.SendToDisplays(categoryMap);
                        lastVariable.SendToDisplays(categoryMap);
                        }
                    break;
                    }
                }
            return;
            }
        //
        //
        #region Meter Settings
        //----------------------------------------
        private readonly int lastGenerator;
        private readonly int messageCache;
        private readonly int firstPropStore;
        private readonly int windowInstance;
        private readonly int lastCategory;
        //
        //========================================
        protected override void CollatePrepareData()
            {
            // Created on first use. Travel and scaled ranges both span 0 to lastCategory, matching
            // the values that ReduceGroup and ToggleDatabase send.
            if(PrepareData == null)
                PrepareData = new RealPrepareEventArgs();
        
            RealPrepareEventArgs xBePrepareData = PrepareData as RealPrepareEventArgs;
            xBePrepareData.TravelMin = xBePrepareData.ScaledMin = 0;
            xBePrepareData.TravelMax = xBePrepareData.ScaledMax = lastCategory;
        
            base.CollatePrepareData();
            return;
            }
        //
        #endregion
        //
        //
        #region Tile Settings
        //----------------------------------------
        int categoryID;
        bool isReverse;
        bool commsActive;
        //
        //========================================
        internal override void ReduceGroup()
            {
            // Colour and validity are reset before the mode-specific state, and in every mode,
            // including ones with no case below.
            SetBaseColour(LedColourType.Blue,true);
            SetInputValidity(InputValidity.Magenta, true);
            SetOutputValidity(OutputValidity.Magenta, true);
        
            switch (FormatActivity)
                {
                case TileTestModeType.TabSettings:
                case TileTestModeType.UserSettings:
                    {
                    previousId = 0;
                    categoryID = 0;
                    isReverse = false;
                    // TabSettings starts with the bar off until a held switch, while UserSettings
                    // draws at once.
                    commsActive = FormatActivity == TileTestModeType.UserSettings;
        
                    // The bar is redrawn from the new state before PrepareAgain runs and the
                    // starting value 0 is sent.
                    SplitDrive();
                    PrepareAgain();
                    SendToDisplays(new RealValueEventArgs(0));
                    break;
                    }
                case TileTestModeType.PreSetting:
                    {
                    // PreSetting starts full and counts down through Input; categoryID and
                    // isReverse are not reset here.
                    previousId = lastCategory;
                    commsActive = true;
        
                    SplitDrive();
                    PrepareAgain();
                    SendToDisplays(new RealValueEventArgs(lastCategory));
                    break;
                    }
                }
        
            return;
            }
        //
        //========================================
        public override void ToggleDatabase(LedColourType newValue)
            {
            // Every 60th call flips isReverse and jumps the level. After 60 calls the level is
            // lastCategory, after 120 it is back to 0, and each jump is sent and redrawn.
            categoryID++;
            if(categoryID == 60)
                {
                isReverse = !isReverse;
                previousId = isReverse ? lastCategory : 0;
                SendToDisplays(new RealValueEventArgs(previousId));
                SplitDrive();
        
                categoryID = 0;
                }
            // The base colour is set on every call, not only when the count wraps.
            SetBaseColour(newValue,true);
            return;
            }
        //
        #endregion
        //
        //========================================
        private class StreamSetAspectToken : AssignerFunction
            {
            /// <summary>
            /// The child display shows an unsigned hex bit value that starts at 0.
            /// </summary>
            public StreamSetAspectToken(String xQueryID, AssignerRegularity xBeNodeBehaviour, int xBeSessionCache, int xBeUriHandle): 
                                        base(xQueryID, xBeNodeBehaviour, xBeSessionCache, xBeUriHandle, DisplayAs.UnsignedHex, new IntValueEventArgs(0), InputValidity.Magenta, OutputValidity.Magenta, DisplayUnits.Bits, LedColourType.NewBackgd, true)
                {
                return;
                }
        
            /// <summary>
            /// Incoming events are ignored, so these displays change only through the owning
            /// token's SendToDisplays calls.
            /// </summary>
            protected override void Input(ValueEventArgs e) { return; }
            }
        }
    }
