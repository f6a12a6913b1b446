/*
 * Receives the assigner's prepare data and LED display values for one file-browser entry, hands
 * them to the entry's site, and records whether the LED is lit.
 */
using System;

namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    internal class SelectPreMonCtrl : AssignerControl
    {
        public SelectPreMonCtrl(FunctionId functionId, FsEntryConfigSite site)
            : base (functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular, functionId.Index)
        {
            configSite = site;
        }

        public bool IsOn
        {
            get { return isOn; }
            private set { isOn = value; }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (configSite != null)
                configSite.ConfigurePrepare (e);
        }  // Prepare()

        public override void Display(ValueEventArgs e)
        {
            LedValueEventArgs f = e as LedValueEventArgs;

            if (f != null)
            {
                LedStatus ledStatus = f.LedStatus;
                // Any status other than StaticOff or Off counts as on, including flashing states.
                IsOn = ledStatus!= LedStatus.StaticOff && ledStatus != LedStatus.Off;

                if (configSite != null)
                {
                    // While on, the manager's OnArgs replace the LED value if the manager provides
                    // them; otherwise the received LED value is passed through.
                    configSite.DisplayResolved (IsOn && configSite.Group.Manager.OnArgs != null
                                                      ? configSite.Group.Manager.OnArgs
                                                      : f
                        );
                }
            }
        }  // Display()

        private readonly FsEntryConfigSite configSite;
        private bool isOn;
    }  // class SelectPreMonCtrl
}  // namespace GraphicsAssigner
