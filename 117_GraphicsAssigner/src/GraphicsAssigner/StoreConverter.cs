/*
 * Presents a contiguous range of one regularity's regulars as slots without storing a list: slot i
 * is regular first + i. The range is clamped to the regularity's helper Min and Max. Its three
 * events ignore subscribers, so it never reports changes.
 */
namespace GraphicsAssigner {
    using PRIRORA.NetworkTypes;

    public class StoreConverter : FileEventArgs {
        private AssignerRegularity regularity;
        private int first;
        private int last;

        /// <summary>
        /// A start below Min rises to Min and a stop above Max falls to Max. A stop still below
        /// start is then raised to start, so the range holds at least one regular. Example: with a
        /// helper range of 1 to 48, start 0 and stop 60 become 1 to 48.
        /// </summary>
        public StoreConverter(AssignerRegularity regularity, int start, int stop) {
            this.regularity = regularity;
            if (start < AssignerRegularityHelper.Min(regularity)) {
                start = AssignerRegularityHelper.Min(regularity);
            }
            if (stop > AssignerRegularityHelper.Max(regularity)) {
                stop = AssignerRegularityHelper.Max(regularity);
            }
            if (stop < start) {
                stop = start;
            }
            this.first = start;
            this.last = stop;
        }

        public StoreConverter(AssignerRegularity regularity) : this(regularity, AssignerRegularityHelper.Min(regularity), AssignerRegularityHelper.Max(regularity)) {
        }

        event DatabaseContext FileEventArgs.previousUserData {
            add {
            }
            remove {
            }
        }

        event QueueFactory FileEventArgs.ResolveConfig {
            add {
            }
            remove {
            }
        }

        event FileInvoker FileEventArgs.ShowStub {
            add {
            }
            remove {
            }
        }

        /// <summary>
        /// Slot act maps to first + act, so first 5 and act 2 give regular 7. An out-of-range slot
        /// returns false with num 0.
        /// </summary>
        public bool HideMemory(int act, out int num, out AssignerRegularity type) {
            type = this.regularity;
            if ((act < 0) || (act >= this.ExtractPartition())) {
                num = 0;
                return false;
            }
            num = this.first + act;
            return true;
        }

        public int ExtractPartition() {
            return ((this.last - this.first) + 1);
        }

        /// <summary>
        /// Succeeds unconditionally, since the clamped range is never empty, and reports last as
        /// the final regular.
        /// </summary>
        public bool SearchPath(out int count, out AssignerRegularity regularity) {
            regularity = this.regularity;
            count = this.last;
            return true;
        }

        /// <summary>
        /// The inverse of HideMemory: regular num maps to slot num - first, returned only if it is
        /// at or after start. A different regularity, or a regular outside first to last, gives -1.
        /// </summary>
        public int ShowDockingPane(int start, int num, AssignerRegularity regularity) {
            if (regularity != this.regularity) {
                return -1;
            }
            if ((num < this.first) || (num > this.last)) {
                return -1;
            }
            int num2 = num - this.first;
            if (num2 >= start) {
                return num2;
            }
            return -1;
        }

        public int ClearTextFile() {
            return -1;
        }
    }
}
