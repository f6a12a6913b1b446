//========================================
#region Using Directives

using System;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

#endregion

namespace USBTiles
    {
    /// <summary>
    /// Shows or hides its builder by sending either previousNode or rootContainer to the displays;
    /// the choice depends on the mode and on held switch events.
    /// </summary>
    public class ClientSettingsAspectToken : TreeNodeInfoAspectToken
        {
        public ClientSettingsAspectToken(String xQueryID, AssignerRegularity xBeNodeBehaviour, int xBeSessionCache, int xBeUriHandle):
                                  base(xQueryID, xBeNodeBehaviour, xBeSessionCache, xBeUriHandle)
            {
            return;
            }

        /// <summary>
        /// Last state passed to ShowBuilder by ReduceGroup or by the TabSettings toggle.
        /// </summary>
        bool beShowBuilder;

        internal override void ReduceGroup()
            {
            // PreSetting starts shown and the other listed modes start hidden; any mode not listed
            // keeps the previous flag.
            switch (FormatActivity)
                {
                case TileTestModeType.Normal:
                case TileTestModeType.UserSettings:
                case TileTestModeType.TabSettings:
                    {
                    beShowBuilder = false;
                    break;
                    }
                case TileTestModeType.PreSetting:
                    {
                    beShowBuilder = true;
                    break;
                    }
                }
            ShowBuilder(beShowBuilder);
            return;
            }

        protected override void Input(ValueEventArgs e)
            {
            SwitchValueEventArgs xSwitchValueEventArgs = e as SwitchValueEventArgs;
            if(xSwitchValueEventArgs == null)
                return;

            if(xSwitchValueEventArgs.SwitchValue == SwitchEventType.SwitchHeld)
                {
                // In TabSettings each hold flips the state; in PreSetting a hold only hides the
                // builder and leaves beShowBuilder unchanged.
                switch (FormatActivity)
                    {
                    case TileTestModeType.TabSettings:
                        {
                        beShowBuilder = !beShowBuilder;
                        ShowBuilder(beShowBuilder);
                        break;
                        }
                    case TileTestModeType.PreSetting:
                        {
                        ShowBuilder(false);
                        break;
                        }
                    }
                }
            return;
            }

        internal virtual void ShowBuilder(bool xBeShowBuilder)
            {
            // true sends previousNode and false sends rootContainer.
            SendToDisplays(xBeShowBuilder ? previousNode : rootContainer);
            return;
            }
        }
    }
