/*
 * Turns a raw switch state into switch events and also reports the pressed state to a separate
 * receiver. A positive state sends PrePress and then Press before telling the receiver true. Zero
 * or a negative state sends only Release and then tells the receiver false. Prepare and Display
 * ignore incoming events.
 */
namespace USBTiles {
    using PRIRORA.AssignerLib;

    public class ViewFactoryServerLayout : TreeNodeFactoryServerLayout {
        /// <summary>
        /// Receiver of the button state.
        /// </summary>
        private readonly QueueServiceServerLayout activeData;

        public ViewFactoryServerLayout(
            string name,
            PRIRORA.NetworkTypes.AssignerRegularity regularity,
            int index,
            int mask,
            AddinQueueServerLayout source,
            QueueServiceServerLayout receiver)
            : base(name, regularity, index, mask, source) {
            this.activeData = receiver;
        }

        public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e) {
        }

        public override void PrintWindow(int state) {
            if (state > 0) {
                // PrePress is sent before Press on every press. A release has no matching
                // pre-event.
                this.Send(PRIRORA.NetworkTypes.SwitchValueEventArgs.PrePress);
                this.Send(PRIRORA.NetworkTypes.SwitchValueEventArgs.Press);
                // The receiver is notified after the switch events have been sent, both on press
                // and on release.
                this.activeData.FormatForm(true);
            }
            else {
                this.Send(PRIRORA.NetworkTypes.SwitchValueEventArgs.Release);
                this.activeData.FormatForm(false);
            }
        }

        public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e) {
        }
    }
}
