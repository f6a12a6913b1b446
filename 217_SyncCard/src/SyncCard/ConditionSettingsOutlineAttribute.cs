/*
 * Keeps a ushort value and, each time it is assigned, sends it as one version entry to the
 * displays through a nested assigner function whose input handler discards everything. The entry's
 * label is "TCM1 Core" when Options.IsBroadcastFamily is true and "Sync Card Core" otherwise.
 * Reading the value returns what was stored and sends nothing.
 */
using System.Globalization;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;

namespace SyncCard
{
    class ConditionSettingsOutlineAttribute
    {
        // Store data:
        ushort lockCache;

        // Need our own assigner function:
        readonly ActionProviderOutlineAttribute lastLog;

        public ConditionSettingsOutlineAttribute()
        {
            lastLog = new ActionProviderOutlineAttribute();
        }

        public ushort ShowNetwork
        {
            get => lockCache;
            set
            {
                lockCache = value;

                // Every assignment sends again, even when the value is unchanged. The second
                // number is fixed at 0, so its text is empty, and the status is always "Up to
                // date" with the flag false.
                lastLog.PrintForm(lockCache, 0, "Up to date", false);
            }
        }

        sealed class ActionProviderOutlineAttribute : AssignerFunction
        {
            public ActionProviderOutlineAttribute() : base
            (
                "SyncCardCoreFirmwareVersionData"
                , AssignerRegularity.Continuous
                , 0, 0
                , DisplayAs.Version
                , null
                , InputValidity.OneInputOnly
                , OutputValidity.DisplayOutputOnly
                , DisplayUnits.Ids
                , LedColourType.None
                , true
            )
            { }

            public void PrintForm(ushort lockCache, ushort lastLog, string userDataMap, bool parentPath)
            {
                // Empty version is zero rather than different default:
                string f = lockCache == 0 ? string.Empty : lockCache.ToString(CultureInfo.InvariantCulture);

                // Empty version is zero rather than different default:
                string tm = lastLog == 0 ? string.Empty : lastLog.ToString(CultureInfo.InvariantCulture);

                // Get name of core:
                string name = Options.Options.IsBroadcastFamily
                    ? "TCM1 Core"
                    : "Sync Card Core";

                // Send value to displays list:
                var sender = new VersionListValueEventArgs(new[] { new VersionData(name, f, tm, userDataMap, parentPath, "Update", 0, 0, 0, null) });
                SendToDisplays(sender);
            }


            /// <summary>
            /// Left empty so that incoming values never change the version. Only PrintForm produces
            /// output.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // No receipt of core version allowed
            }
        }
    }
}
