/*
 * Pairs a version-list function and an update function for one DSP sound card, both built from the
 * same prefix and display name. Each of its two public methods forwards to both members, version
 * list first. DeleteStore passes on the reported hardware variant, and AttachDialog calls
 * AttachOutline on each.
 */
namespace AudioEngine
{
    using PRIRORA.AudioEngineLib;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;

    /// <summary>
    /// Adaptor class linking the version list and the firmware update functions of a DSP sound card
    /// </summary>
    internal class TextFileInvoker
    {
	    private readonly ServerInfo versionListFunction;
	    private readonly SelectionSerializer updateFunction;

        /// <summary>
        /// Both members are created here and are readonly, so the private getters always return
        /// these same instances.
        /// </summary>
        public TextFileInvoker(string prefix, string displayName)
        {
            this.versionListFunction = new ServerInfo(prefix, displayName);
            this.updateFunction = new SelectionSerializer(prefix, displayName);
        }

        private ServerInfo VersionListFunc
        {
            get
            { 
                return this.versionListFunction;
            }
        }

        private SelectionSerializer UpdateFunc
        {
            get
            {
                return this.updateFunction;
            }
        }


        public void DeleteStore(DspSoundCardHardwareVariant hardwareVariant)
        {
            this.VersionListFunc.FormatQueue(hardwareVariant);
            this.UpdateFunc.FormatQueue(hardwareVariant);
        }


        public void AttachDialog()
        {
            this.VersionListFunc.AttachOutline();
            this.UpdateFunc.AttachOutline();
        }
    }
}
