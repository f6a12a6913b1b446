/*
 * Holds the ordered list of regular-and-regularity slots that displays page through, and tells
 * previousUserData subscribers which index range changed. The list can be built from a layer's
 * banks, twelve slots per bank padded with AudioMux 0 fillers, or from explicit lists and number
 * ranges. The lookups HideMemory, ExtractPartition, SearchPath and ShowDockingPane all read the
 * same list the mutators change. The rebuild, move and overwrite methods notify subscribers with a
 * start index and a stop, using stop -1 for whole-list or tail changes. The append methods do not
 * notify.
 */
namespace GraphicsAssigner {
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public class OptionsProvider : FileEventArgs {
        /// <summary>
        /// AddDomain hands out this same reference. AttachSelection and RebuildServer(list) replace
        /// the list rather than clearing it, so a reference taken earlier keeps the old contents.
        /// </summary>
        protected List<PRIRORA.NetworkTypes.RegularAndRegularity> activeSession;

        /// <summary>
        /// The delegate behind previousUserData. RemoveFile invokes it with a start and stop index.
        /// </summary>
        private DatabaseContext regularsChanged;
        /// <summary>
        /// A comparison delegate created on the first AttachSelection that has banks, then shared
        /// by every instance.
        /// </summary>
        private static Comparison<BankMetadata> bankComparison;

        public OptionsProvider() {
            this.activeSession = new List<PRIRORA.NetworkTypes.RegularAndRegularity>();
        }

        /// <summary>
        /// Uses the caller's list itself, not a copy, so later changes made through either side
        /// show up in both.
        /// </summary>
        public OptionsProvider(List<PRIRORA.NetworkTypes.RegularAndRegularity> groupCache) {
            this.activeSession = groupCache;
        }

        /// <summary>
        /// Building from the layer also raises a (0, -1) notification, but no subscriber can be
        /// attached yet during construction.
        /// </summary>
        public OptionsProvider(LayerMetadata layer) {
            this.AttachSelection(layer);
        }

        internal List<PRIRORA.NetworkTypes.RegularAndRegularity> AddDomain {
            get {
                return this.activeSession;
            }
        }

        /// <summary>
        /// Lays out twelve slots per bank, so bank N fills indices (N-1)*12 to N*12-1. Gaps before
        /// a bank are filled with AudioMux 0 entries, short banks are padded and long ones
        /// truncated to twelve. Banks numbered 0 or below, or with null Regulars, are skipped
        /// without advancing expected, and a repeated bank number appends another twelve slots.
        /// Example: banks 1 and 3 with 5 and 12 regulars give 5 regulars, 7 fillers, 12 fillers for
        /// bank 2, then bank 3's 12, making 36.
        /// </summary>
        public void AttachSelection(LayerMetadata layer) {
            List<PRIRORA.NetworkTypes.RegularAndRegularity> sc = new List<PRIRORA.NetworkTypes.RegularAndRegularity>();
            // With no banks the list ends up empty, but subscribers are still notified.
            if (layer.Banks.Any<BankMetadata>()) {
                List <BankMetadata> bcbanks = layer.Banks;
                    if (bankComparison == null) {
                        bankComparison = new Comparison<BankMetadata>(OptionsProvider.CompareBankNumbers);
                    }
                    // Sorting reorders the layer's own Banks list, which the caller will see. The
                    // loop below needs ascending order to measure gaps.
                    bcbanks.Sort(bankComparison);
                    int expected = 1;
                    foreach (BankMetadata bank in layer.Banks) {
                        if (bank.BankNumber > 0 && bank.Regulars != null) {
                            if (expected < bank.BankNumber) {
                                // Each wholly absent bank costs twelve fillers. For example,
                                // expected 2 and bank 5 add 36.
                                int missing = (bank.BankNumber - expected) * 12;
                                for (int i = 0; i < missing; i++) {
                                    sc.Add(new PRIRORA.NetworkTypes.RegularAndRegularity(PRIRORA.NetworkTypes.AssignerRegularity.AudioMux, 0));
                                }
                            }
                            for (int i = 0; i < 12; i++) {
                                if (i < bank.Regulars.Count) {
                                    sc.Add(bank.Regulars[i]);
                                } else {
                                    sc.Add(new PRIRORA.NetworkTypes.RegularAndRegularity(PRIRORA.NetworkTypes.AssignerRegularity.AudioMux, 0));
                                }
                            }
                            // Setting expected from this bank's number, rather than adding one, is
                            // what lets the next gap be measured.
                            expected = bank.BankNumber + 1;
                        }
                    }
                }
            // The new list replaces the old one only once it is fully built, so readers never see
            // a half-filled list.
            this.activeSession = sc;
            this.RemoveFile(0, -1);
        }

        /// <summary>
        /// Copies the entries into a fresh list, so later changes to the argument do not reach this
        /// provider. A null argument gives an empty list. Subscribers get (0, -1).
        /// </summary>
        public void RebuildServer(List<PRIRORA.NetworkTypes.RegularAndRegularity> regulars) {
            List<PRIRORA.NetworkTypes.RegularAndRegularity> list = new List<PRIRORA.NetworkTypes.RegularAndRegularity>();
            if (regulars != null) {
                list.AddRange(regulars);
            }
            this.activeSession = list;
            this.RemoveFile(0, -1);
        }

        /// <summary>
        /// Overwrites target entries from offset onward. Source entries that would fall past the
        /// end are dropped, never appended, so target never grows. The offset must be zero or more;
        /// a negative one makes the indexer throw.
        /// </summary>
        internal static void RebuildServer(List<PRIRORA.NetworkTypes.RegularAndRegularity> target, int offset, List<PRIRORA.NetworkTypes.RegularAndRegularity> source) {
            for (int i = 0; i < source.Count; i++) {
                if ((i + offset) < target.Count) {
                    target[i + offset] = source[i];
                }
            }
        }

        /// <summary>
        /// Resets each listed index to the AudioMux 0 filler. Indices at or past the end are
        /// ignored, a negative index throws, and a repeated index is simply reset again.
        /// </summary>
        internal static void ToggleAssistant(List<PRIRORA.NetworkTypes.RegularAndRegularity> target, List<int> indices) {
            foreach (int i in indices) {
                if (i < target.Count) {
                    target[i] = new PRIRORA.NetworkTypes.RegularAndRegularity(AssignerRegularity.AudioMux, 0);
                }
            }
        }

        /// <summary>
        /// Clears slots in this provider's list without raising any change notification.
        /// </summary>
        internal void ToggleAssistant(List<int> indices) {
            ToggleAssistant(this.activeSession, indices);
        }

        /// <summary>
        /// Moves the entry at selection to position offset, counted in the list after the entry is
        /// removed. Example: [A,B,C,D] with selection 0 and offset 2 gives [B,C,A,D]. An offset
        /// equal to the shortened length appends the entry. A selection outside the list changes
        /// nothing.
        /// </summary>
        internal static void ReplacePlugin(List<PRIRORA.NetworkTypes.RegularAndRegularity> target, int offset, int selection) {
            if ((selection >= 0) && (selection < target.Count)) {
                PRIRORA.NetworkTypes.RegularAndRegularity nc = target[selection];
                target.RemoveAt(selection);
                if ((offset >= 0) && (offset < target.Count)) {
                    target.Insert(offset, nc);
                } else if ((offset >= 0) && (offset == target.Count)) {
                    target.Add(nc);
                } 
            }
        }

        /// <summary>
        /// Notifies from the lower of the two indices to the end, because every entry between them
        /// shifts by one.
        /// </summary>
        public void ReplacePlugin(int offset, int selection) {
            OptionsProvider.ReplacePlugin(this.activeSession, offset, selection);
            if (offset < selection) {
                this.RemoveFile(offset, -1);
            } else {
                this.RemoveFile(selection, -1);
            }
        }

        /// <summary>
        /// Reports offset to offset + sp.Count as changed. That stop can exceed the list length
        /// when sp runs past the end, since those extra entries are dropped.
        /// </summary>
        public void RebuildServer(int offset, List<PRIRORA.NetworkTypes.RegularAndRegularity> sp) {
            RebuildServer(this.activeSession, offset, sp);
            this.RemoveFile(offset, offset + sp.Count);
        }

        /// <summary>
        /// Rewrites one bank's slots in place; bank 2, for example, starts at index 12. At most
        /// twelve regulars are taken, and a bank with fewer leaves its remaining old slots
        /// untouched.
        /// </summary>
        public void UncheckDisk(BankMetadata bank) {
            this.RebuildServer((bank.BankNumber - 1) * 12, bank.Regulars.Take(12).ToList());
        }

        /// <summary>
        /// Nothing happens when no subscriber is attached.
        /// </summary>
        protected void RemoveFile(int start, int stop) {
            if (regularsChanged != null) {
                regularsChanged(start, stop);
            }
        }

        /// <summary>
        /// Appends every regular of the type from its helper Min to Max inclusive, then pads to a
        /// multiple of lastBank. A lastBank of 0 or less skips the padding. No notification is
        /// raised.
        /// </summary>
        public void FreeDrive(PRIRORA.NetworkTypes.AssignerRegularity type, int lastBank = 12) {
            this.CloneTextFile(AssignerRegularityHelper.Min(type), AssignerRegularityHelper.Max(type), type);
            if (lastBank > 0) {
                this.ResolvePlugin(lastBank);
            }
        }

        /// <summary>
        /// Appends one entry per number from from to to inclusive, and nothing when to is below
        /// from.
        /// </summary>
        public void CloneTextFile(int from, int to, AssignerRegularity regularity) {
            for (int i = from; i <= to; i++) {
                this.activeSession.Add(new PRIRORA.NetworkTypes.RegularAndRegularity(regularity, i));
            }
        }

        public void CloneTextFile(PRIRORA.NetworkTypes.RegularAndRegularity regulatActualAndRegularity) {
            this.activeSession.Add(regulatActualAndRegularity);
        }

        /// <summary>
        /// Appends in the order given. None of the CloneTextFile overloads notify subscribers.
        /// </summary>
        public void CloneTextFile(IList<PRIRORA.NetworkTypes.RegularAndRegularity> regulatsActualAndRegularity) {
            this.activeSession.AddRange(regulatsActualAndRegularity);
        }

        public void CloneTextFile(List<int> regulars, AssignerRegularity regularity) {
            foreach (int i in regulars) {
                this.activeSession.Add(new PRIRORA.NetworkTypes.RegularAndRegularity(regularity, i));
            }
        }

        private void AddEmptyRegulars(int count) {
            for (int i = 0; i < count; i++) {
                this.activeSession.Add(new PRIRORA.NetworkTypes.RegularAndRegularity(PRIRORA.NetworkTypes.AssignerRegularity.AudioMux, 0));
            }
        }

        /// <summary>
        /// Pads up to the next multiple of factor. With 26 entries and factor 12 the remainder is
        /// 2, so 10 fillers are added to reach 36. The factor must not be zero, since the modulo
        /// would throw.
        /// </summary>
        public void ResolvePlugin(int factor = 12) {
            int count = this.activeSession.Count % factor;
            if (count > 0) {
                this.AddEmptyRegulars(factor - count);
            }
        }

        /// <summary>
        /// An out-of-range index returns false with the AudioMux 0 filler values.
        /// </summary>
        public bool HideMemory(int act, out int num, out AssignerRegularity type) {
            List<PRIRORA.NetworkTypes.RegularAndRegularity> regulars = this.activeSession;
            if ((act >= 0) && (act < regulars.Count)) {
                num = regulars[act].Regular;
                type = regulars[act].Regularity;
                return true;
            }
            num = 0;
            type = AssignerRegularity.AudioMux;
            return false;
        }

        public int ExtractPartition() {
            List<PRIRORA.NetworkTypes.RegularAndRegularity> regulars = this.activeSession;
            return regulars.Count;
        }

        /// <summary>
        /// Reports the last slot's regular and regularity, or false with filler values when the
        /// list is empty.
        /// </summary>
        public bool SearchPath(out int count, out AssignerRegularity regularity) {
            List<PRIRORA.NetworkTypes.RegularAndRegularity> regulatActualAndRegularitys = this.activeSession;
            int num = regulatActualAndRegularitys.Count;
            if (num > 0) {
                count = regulatActualAndRegularitys[num - 1].Regular;
                regularity = regulatActualAndRegularitys[num - 1].Regularity;
                return true;
            } else {
                count = 0;
                regularity = AssignerRegularity.AudioMux;
                return false;
            }
        }

        /// <summary>
        /// A linear search from start for the first slot whose regular and regularity both match.
        /// It returns that index, or -1 if none matches.
        /// </summary>
        public int ShowDockingPane(int start, int num, AssignerRegularity regularity) {
            List<PRIRORA.NetworkTypes.RegularAndRegularity> regulatActualAndRegularitys = this.activeSession;
            for (int i = start; i < regulatActualAndRegularitys.Count; i++) {
                if ((regulatActualAndRegularitys[i].Regular == num) && (regulatActualAndRegularitys[i].Regularity == regularity)) {
                    return i;
                }
            }
            return -1;
        }

        public int ClearTextFile() {
            return -1;
        }

        /// <summary>
        /// Uses the same compare-exchange loop as above, retrying until the swap succeeds against
        /// the value that was read.
        /// </summary>
        public event DatabaseContext previousUserData {
            add {
                DatabaseContext handler = this.regularsChanged;
                DatabaseContext comparand;
                do {
                    comparand = handler;
                    DatabaseContext value2 = (DatabaseContext)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange<DatabaseContext>(ref this.regularsChanged, value2, comparand);
                } while (!ReferenceEquals(handler, comparand));
            }
            remove {
                DatabaseContext handler = this.regularsChanged;
                DatabaseContext comparand;
                do {
                    comparand = handler;
                    DatabaseContext value2 = (DatabaseContext)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange<DatabaseContext>(ref this.regularsChanged, value2, comparand);
                } while (!ReferenceEquals(handler, comparand));
            }
        }


        /// <summary>
        /// The explicitly implemented ResolveConfig and ShowStub events discard their subscribers,
        /// so those handlers are never called.
        /// </summary>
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
        /// Orders banks by ascending BankNumber. It compares rather than subtracts, so extreme
        /// numbers cannot overflow.
        /// </summary>
        private static int CompareBankNumbers(BankMetadata lhs, BankMetadata rhs) {
            if (lhs.BankNumber < rhs.BankNumber) {
                return -1;
            }
            if (lhs.BankNumber == rhs.BankNumber) {
                return 0;
            }
            return 1;
        }
    }
}
