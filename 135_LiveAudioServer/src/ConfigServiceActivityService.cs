/*
 * Exports one shared LocalHostNameProvider instance through MEF. Because its importing constructor
 * is private, only the container can create it.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.AudioServer.IO;

namespace LiveAudioServer {
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IProvidesLocalHostName))]
    public sealed class ConfigServiceActivityService : LocalHostNameProvider {
        [ImportingConstructor]
        private ConfigServiceActivityService() { }
    }
}
