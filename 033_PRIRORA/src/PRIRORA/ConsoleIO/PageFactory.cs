/*
 * Returns the SubHost for a SubHostID. It reuses one from a map built once from the host at
 * construction, or else creates a new one. A new sub-host is titled by the registry's labeller, or
 * by id.CheckPath() when no labeller exists, and takes the id's layers. The map is never added to,
 * so each call for an unmapped id builds a fresh SubHost.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils;

namespace PRIRORA.ConsoleIO
{
    internal sealed class PageFactory : DisposableObject
    {
        private Host _host;
        private Dictionary<SubHostID, SubHost> _SubHostByID;
        private SubHostLabellersRegistry _SubHostLabellersRegistry;

        public PageFactory(Host host, SubHostLabellersRegistry SubHostLabellersRegistry)
        {
            this._host = host;
            this._SubHostByID = this._host.BuildMapOfConsoleSubHostsToIds();
            this._SubHostLabellersRegistry = SubHostLabellersRegistry;
        }

        public SubHost RebuildXmlFileAndJoinDirectory(SubHostID id)
        {
            return this.FindExistingSubHost(id) ??
                   this.CreateSubHost(id);
        }

        private SubHost FindExistingSubHost(SubHostID id)
        {
            // A missing id yields null, which makes the ?? in RebuildXmlFileAndJoinDirectory fall
            // through to creation.
            return this._SubHostByID.TryGetValueOrDefault(id, null);
        }

        private SubHost CreateSubHost(SubHostID id)
        {
            ILabelsSubHost labeller = this._SubHostLabellersRegistry.GetLabeller(id);
            string title = (labeller != null ? labeller.Title : id.CheckPath());
            SubHost subHost = new SubHost(this._host, (ushort)id, title);
            subHost.Layers = id.GetLayers();
            return subHost;
        }

        protected override void Dispose(Boolean disposeManagedResources)
        {
            // The finally block runs base.Dispose even if clearing the fields throws.
            try
            {
                if (disposeManagedResources)
                {
                    // eliminate managed refs
                    this._host = null;
                    this._SubHostByID = null;
                    this._SubHostLabellersRegistry = null;
                }
            }
            finally
            {
                // always let base clean up after us
                base.Dispose(disposeManagedResources);
            }
        }
    }
}
