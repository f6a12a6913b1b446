/*
 * Provides an assigner control, named after the function with ".SelectMgrCtrl" appended, that
 * relays events to its ConfigInvokerConditionInfo. Prepare events go to the entry's NavigateLine,
 * which stores them in the entry's ClientEventArgsConditionInfo. LED display values set IsOn and
 * then call CheckSelection. The entry reads IsOn through CheckMenu.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;

namespace GraphicsAssigner
{
    internal class ConfigProviderConditionInfo : AssignerControl
    {
        private readonly ConfigInvokerConditionInfo mMenuEntry;
        /// <summary>
        /// Written only by Display; a value that is not an LED value leaves it unchanged.
        /// </summary>
        private bool mIsOn;

        public ConfigProviderConditionInfo(FunctionId function, ConfigInvokerConditionInfo menuEntry)
            : base(function.Name + ".SelectMgrCtrl", function.Regularity, function.Regular, function.Index)
        {
            mMenuEntry = menuEntry;
        }

        public bool IsOn
        {
            get { return mIsOn; }
            private set { mIsOn = value; }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (mMenuEntry != null)
            {
                mMenuEntry.NavigateLine(e);
            }
        }

        public override void Display(ValueEventArgs e)
        {
            LedValueEventArgs v = e as LedValueEventArgs;
            if (v != null)
            {
                switch (v.LedStatus)
                {
                    case LedStatus.Off:
                    case LedStatus.Undefined:   // there is an assignment.. just set/reset undefined as off..
                        // IsOn must be set before CheckSelection, because CheckSelection reads it
                        // through CheckMenu to decide whether to publish this entry's offset.
                        IsOn = false;
                        if (mMenuEntry != null)
                        {
                            mMenuEntry.CheckSelection(v);
                        }
                        break;
                    // Any other status, such as On or a blink, counts as on.
                    default:
                        IsOn = true;
                        if (mMenuEntry != null)
                        {
                            // IsOn is true here, so the test reduces to whether the manager holds
                            // OnArgs. If it does, that shared value is passed instead of this LED
                            // value.
                            mMenuEntry.CheckSelection(IsOn && mMenuEntry.Group.Manager.OnArgs != null ? mMenuEntry.Group.Manager.OnArgs : v);
                        }
                        break;
                }
            }
        }
    }
}
