/*
 * Exposes a ConnectivityMode value as an element chosen from a menu. The constructor registers it
 * under the given name, regularity, ID, index and two keywords. ViewPlugin reads the current enum
 * value or sends a new one through ProcessForm.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class DomainFactory : ReferenceContextRegistryTree<ConnectivityMode>
    {
        public DomainFactory(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, EnumValueEventArgs<ConnectivityMode> userDataID)
            : base(userDataID, null)
        {
            string VALUE_EDITOR_NAME = urlList;
            AssignerRegularity Registry = cancelInitialized;
            int ID = parentVersion;
            int Index = childUrl;

            string[] keywords = { "CMde", "ConnMode" };

            PrintFunction(new ResourceTreeRegistryTree<ConnectivityMode>(
                VALUE_EDITOR_NAME,
                Registry,
                ID,
                Index,
                keywords,
                this,
                DisplayAs.SelectFromMenu),
                new CommandServiceRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));
        }

        /// <summary>
        /// The getter returns the value held by DisconnectReference. The setter does not store the
        /// value itself; it wraps it in EnumValueEventArgs and passes it to ProcessForm.
        /// </summary>
        public ConnectivityMode ViewPlugin
        {
            get
            {
                return DisconnectReference.EnumValue;
            }

            set
            {
                ProcessForm(new EnumValueEventArgs<ConnectivityMode>(value));
            }
        }

        /// <summary>
        /// This override has an empty body, so calling UpdateHardware does nothing here.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
