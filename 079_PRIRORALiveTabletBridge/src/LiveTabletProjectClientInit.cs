using System.Collections.Generic;
using PRIRORA.AssignerNetworked;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.AssignerLib;
using PRIRORA.ViewModel;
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
            : base(ComponentType.TabletBridge, ClientLocation.OutsideServerApp)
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

        /// <summary>
        /// The bridge has no late project tasks: its view models follow the console through the assigner.
        /// </summary>
        public override void DoLateInitTasks(Client client)
        {
        }
    }
}
