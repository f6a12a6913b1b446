/*
 * Turns a raw switch state into switch events: any positive state sends Press, and zero or a
 * negative state sends Release. Prepare and Display have empty bodies, so incoming prepare and
 * value events leave this control unchanged.
 */
namespace USBTiles {
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public class ContextFactoryServerLayout : TreeNodeFactoryServerLayout {
        public ContextFactoryServerLayout(
            string name,
            AssignerRegularity regularity,
            int index,
            int mask,
            AddinQueueServerLayout source)
            : base(name, regularity, index, mask, source) {
        }

        public override void Prepare(PrepareEventArgs e) {
        }

        public override void PrintWindow(int state) {
            if (state > 0) {
                this.Send(SwitchValueEventArgs.Press);
            }
            else {
                this.Send(SwitchValueEventArgs.Release);
            }
        }

        public override void Display(ValueEventArgs e) {
        }
    }
}
