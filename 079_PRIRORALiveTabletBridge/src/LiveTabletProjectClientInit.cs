using System.Collections.Generic;
using PRIRORA.AssignerLayering;
using PRIRORA.AssignerNetworked;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.ProjectLib.Tempest;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssigner;
using PRIRORA.Assigner;
using PRIRORA.Options;
using PRIRORA.ViewModel;
using PRIRORA.LiveTabletBridge.AssignerConfig;
using PRIRORA.NetworkTypes;
using PRIRORA.TabletBridge;

namespace PRIRORA.LiveTabletBridge
{
    /// <summary>
    /// Client setup for the live tablet bridge. It registers as a local component.
    /// </summary>
    class LiveTabletProjectClientInit : ClientInit
    {
        public LiveTabletProjectClientInit()
            : base(ComponentType.LiveTabletBridge, ClientLocation.LOCAL)
        {
        }

        /// <summary>
        /// Only the "Misc" entry is loaded. A new list is returned on each get, so changes made by
        /// a caller are not kept.
        /// </summary>
        public override List<string> LoadOrderList
        {
            get
            {
                return new List<string>{"Misc"};
            }
        }
    }
}
