/*
 * Returns the console sub-host for an ID, taking it from a map that the host builds once at
 * construction. When the ID is absent, it builds a new sub-host titled by a registered labeller or
 * by the ID's default title. Disposal drops the host and map references.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.ConsoleIO
{
    internal sealed class SubHostResolver : DisposableObject
    {
        private Host host;
        private Dictionary<SubHostID, SubHost> subHostsById;

        public SubHostResolver(Host captionID)
        {
            host = captionID;
            subHostsById = captionID.BuildMapOfConsoleSubHostsToIds();
        }

        public SubHost GetSubHost(SubHostID captionID)
        {
            // New sub-hosts are not added to the map, so each call for an unmapped ID returns a
            // separate instance.
            return FindSubHost(captionID) ??
            CreateSubHost(captionID);
        }


        private SubHost FindSubHost(SubHostID captionID)
        {
            return subHostsById.TryGetValueOrDefault(captionID, null);
        }

        private SubHost CreateSubHost(SubHostID captionID)
        {
            ILabelsSubHost intent = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(captionID);
            String overlay = intent != null ? intent.Title : captionID.GetDefaultTitle();

            var padding = new SubHost(host, (UInt16)captionID, overlay);

            padding.Layers = captionID.GetLayers();

            return padding;
        }

        protected override void Dispose(Boolean canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    host = null;
                    subHostsById = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
