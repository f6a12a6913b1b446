/*
 * Passes integer values from the assigner to the target's BuildDomain. Events that are not
 * IntValueEventArgs, including null, are ignored, and Prepare does nothing.
 */
namespace USBTiles {
    using PRIRORA.AssignerLib;

    public class PageSiteServerLayout : AssignerControl {
        private readonly FormEditorServerLayout keywordsCount;

        public PageSiteServerLayout(
            string name,
            PRIRORA.NetworkTypes.AssignerRegularity regularity,
            int index,
            int subIndex,
            FormEditorServerLayout target)
            : base(name, regularity, index, subIndex) {
            this.keywordsCount = target;
        }

        public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e) {
        }

        public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e) {
            var value = e as PRIRORA.NetworkTypes.IntValueEventArgs;
            if (value == null) {
                return;
            }

            // The cast keeps only the low 16 bits. For example, 70000 becomes 4464 and -1 becomes
            // 65535.
            this.keywordsCount.BuildDomain = (ushort)value.IntValue;
        }
    }
}
