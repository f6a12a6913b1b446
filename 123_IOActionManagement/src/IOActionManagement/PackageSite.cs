/*
 * Holds one lazily created, process-wide ControlService of MIDI output actions, reached through
 * DisconnectBookmark; the private constructor stops other code from making more.
 */
namespace IOActionManagement {
    using System;
    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.TalbeVik.OutputActionLib;

    internal class PackageSite : ControlService<MidiOutputAction> {
        static readonly Lazy<PackageSite> containerInstance = new(ExtractToolbar);

        static PackageSite ExtractToolbar() => new();

        private PackageSite() { }

        public static PackageSite DisconnectBookmark => containerInstance.Value;
    }
}
