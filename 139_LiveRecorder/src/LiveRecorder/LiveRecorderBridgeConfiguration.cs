/*
 * Exposes a subnetwork host and a wrapper through the configuration interface the recorder core
 * reads. The host is passed through as is, and each of the wrapper's two IO collections is
 * projected to its Quote domains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using RehearseMode;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
    // Bridge configuration handed to the recorder core: the bulk IO subnetwork host
    // and the wrapper's inbound and outbound IOs.
    class LiveRecorderBridgeConfiguration : DialogLoaderServerLayout
    , EditorSerializerServerLayout, IDisposable
    {
        private readonly SubHost subHost;
        private readonly PluginTypeServerLayout wrapper;

        public LiveRecorderBridgeConfiguration(SubHost host, PluginTypeServerLayout mergeActivity)
        {
            this.subHost = host;
            this.wrapper = mergeActivity;
        }

        SubHost EditorSerializerServerLayout.DeployDockingPane { get => this.subHost; }
        /// <summary>
        /// Each getter reads the wrapper anew and Select is deferred, so the domains reflect the
        /// wrapper's collections at the moment they are enumerated.
        /// </summary>
        IEnumerable<Domain> EditorSerializerServerLayout.ShowFunction { get => this.wrapper.NavigateDialog.Select(d => d.Quote); }
        IEnumerable<Domain> EditorSerializerServerLayout.EditBookmark { get => this.wrapper.CopyEmulator.Select(d => d.Quote); }
    }
}
