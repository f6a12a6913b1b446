using PRIRORA.SolraLor.Domains;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Resolves sub-hosts by id for one host, preferring the host's existing console sub-hosts over
    /// newly built ones.
    /// </summary>
    internal sealed class SubHostResolver : DisposableObject
    {
        private Host optionsCache;
        private Dictionary<SubHostID, SubHost> managerToken;

        public SubHostResolver(Host captionID)
        {
            optionsCache = captionID;
            managerToken = captionID.BuildMapOfConsoleSubHostsToIds();
        }

        public SubHost SplitPathAndReplaceDomain(SubHostID captionID)
        {
            // A sub-host built on a miss is not added to the map, so each miss for the same id
            // returns a new instance.
            return ShowGroupAndReplaceDomain(captionID) ??
            CheckWindowAndReplaceDomain(captionID);
        }


        private SubHost ShowGroupAndReplaceDomain(SubHostID captionID)
        {
            return managerToken.TryGetValueOrDefault(captionID, null);
        }

        private SubHost CheckWindowAndReplaceDomain(SubHostID captionID)
        {
            ILabelsSubHost intent = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(captionID);
            // A registered labeller's title wins; otherwise the id's default title is used.
            String overlay = intent != null ? intent.Title : captionID.GetDefaultTitle();

            // The id is narrowed to UInt16 for the SubHost constructor.
            var padding = new SubHost(optionsCache, (UInt16)captionID, overlay);

            padding.Layers = captionID.GetLayers();

            return padding;
        }

        protected override void Dispose(Boolean canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Dropping the references makes later calls fail with NullReferenceException
                    // rather than use a stale host.
                    optionsCache = null;
                    managerToken = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
